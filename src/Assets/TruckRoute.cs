/*
 * TruckRoute keeps a polyline in local space and answers a world position and a flat heading at
 * any distance along it. TruckRouteDriver moves a kinematic Rigidbody along that route in
 * FixedUpdate, outbound or returning. It limits speed by curvature, remaining distance, the farmer
 * and chickens. Start sets up the body, adds TruckAudio and TruckChickenAvoidance if missing, and
 * can prepare a trip at the route start. BeginTrip starts a new trip and RestoreTravel reapplies
 * saved state. LateUpdate blends a sampled bounce clip onto a chassis child by speed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltatix
{
    public sealed class TruckRoute : MonoBehaviour
    {
        public List<Vector3> points = new List<Vector3>();
        public Transform ground;
        public float previewWidth = 2.8f;

        /// <summary>
        /// Recomputed on every access by summing segment lengths in local units.
        /// </summary>
        public float Length
        {
            get
            {
                float length = 0f;
                for (int i = 1; i < points.Count; i++) length += Vector3.Distance(points[i - 1], points[i]);
                return length;
            }
        }

        /// <summary>
        /// Walks the segments, subtracting each one's length until the distance falls inside one.
        /// Example: points (0,0,0), (4,0,0), (4,0,3) and distance 6 leave 2 of the second segment's
        /// 3, giving (4,0,2). Zero or negative distances give the first point, and distances past
        /// the end give the last.
        /// </summary>
        public Vector3 Position(float distance)
        {
            if (points.Count == 0) return transform.position;
            for (int i = 1; i < points.Count; i++)
            {
                float segment = Vector3.Distance(points[i - 1], points[i]);
                if (distance <= segment)
                    return transform.TransformPoint(Vector3.Lerp(points[i - 1], points[i], segment > 0.0001f ? distance / segment : 0f));
                distance -= segment;
            }
            return transform.TransformPoint(points[points.Count - 1]);
        }

        /// <summary>
        /// Samples 0.3 ahead and 0.1 behind, so the end still yields a heading. The result is
        /// flattened to the ground plane. It falls back to world forward when the samples coincide,
        /// as on a one-point route.
        /// </summary>
        public Vector3 Direction(float distance)
        {
            distance = Mathf.Min(distance, Length);
            Vector3 delta = Position(distance + 0.3f) - Position(Mathf.Max(0f, distance - 0.1f));
            delta.y = 0f;
            return delta.sqrMagnitude > 0.00001f ? delta.normalized : Vector3.forward;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            for (int i = 1; i < points.Count; i++) Gizmos.DrawLine(transform.TransformPoint(points[i - 1]), transform.TransformPoint(points[i]));
            if (points.Count > 0)
            {
                Gizmos.color = Color.green; Gizmos.DrawSphere(Position(0f) + Vector3.up * 0.15f, 0.25f);
                Gizmos.color = Color.red; Gizmos.DrawSphere(Position(Length) + Vector3.up * 0.15f, 0.25f);
            }
        }
    }

    [RequireComponent(typeof(Rigidbody))]
    public sealed class TruckRouteDriver : MonoBehaviour
    {
        public TruckRoute route;
        public Transform farmer;
        public float cruiseSpeed = 2.2f;
        public float acceleration = 1.1f;
        public float braking = 4f;
        public float frontOverhang = 2.6f;
        public float truckHalfWidth = 1.3f;
        public float stopGap = 0.8f;
        public float wheelRadius = 0.53f;
        public float groundOffset = 0.03f;
        public bool driveOnPlay = true;
        public AnimationClip bounceClip;
        public Animator visualAnimator;
        public float modelYawOffset;

        TruckChickenAvoidance chickens;

        public float CurrentSpeed { get; private set; }
        public bool WaitingForFarmer { get; private set; }
        public bool Finished { get; private set; }
        public bool Returning { get; private set; }
        public bool IsDriving => prepared && !Finished;
        public float SavedTravel => travelled;
        public bool SavedPrepared => prepared;

        /// <summary>
        /// Normalizes the rotation and sets both the body and the transform so the pose applies at
        /// once. WaitingForFarmer is left as it was.
        /// </summary>
        public void RestoreTravel(float distance, bool returning, bool wasPrepared, bool finished, float speed,
                                  Vector3 position, Quaternion rotation)
        {
            if (!body) body = GetComponent<Rigidbody>();
            rotation = Quaternion.Normalize(rotation);
            travelled = distance; Returning = returning; prepared = wasPrepared;
            Finished = finished; CurrentSpeed = speed;
            body.position = position; body.rotation = rotation;
            transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// Returning trips measure from the route's end; distances past the length clamp to the
        /// start.
        /// </summary>
        Vector3 TripPosition(float d) => route.Position(Returning ? Mathf.Max(0f, route.Length - d) : d);
        /// <summary>
        /// Samples the mirrored distance, kept 0.01 inside each end, and negates it.
        /// </summary>
        Vector3 TripDirection(float d) => Returning
            ? -route.Direction(Mathf.Clamp(route.Length - d, 0.01f, route.Length - 0.01f))
            : route.Direction(d);

        /// <summary>
        /// Refuses a missing route, fewer than two points, a length under 1, or a trip already
        /// running. A finished trip can be restarted.
        /// </summary>
        public bool BeginTrip(bool returning = false)
        {
            if (!route || route.points.Count < 2 || route.Length < 1f || IsDriving) return false;
            if (!body) body = GetComponent<Rigidbody>();
            Returning = returning; travelled = 0f; Finished = false; CurrentSpeed = 0f; WaitingForFarmer = false;
            body.position = TripPosition(0f) + Vector3.up * groundOffset;
            // modelYawOffset turns the model relative to the travel heading.
            body.rotation = Quaternion.LookRotation(TripDirection(0f)) * Quaternion.Euler(0f, modelYawOffset, 0f);
            prepared = true;
            return true;
        }
        Rigidbody body;
        float travelled, wheelPhase, bounceWeight;
        Transform chassis;
        Vector3 restPosition;
        Quaternion restRotation;
        bool prepared;

        void Start()
        {
            body = GetComponent<Rigidbody>();
            // Kinematic, so only MovePosition and MoveRotation move it.
            body.isKinematic = true; body.useGravity = false;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            if (!GetComponent<TruckAudio>()) gameObject.AddComponent<TruckAudio>();
            chickens = GetComponent<TruckChickenAvoidance>();
            if (!chickens) chickens = gameObject.AddComponent<TruckChickenAvoidance>();
            if (visualAnimator)
            {
                // The animator is disabled because LateUpdate samples the clip by hand.
                visualAnimator.enabled = false;
                foreach (Transform child in visualAnimator.GetComponentsInChildren<Transform>())
                    if (child.name == "Chassis") { chassis = child; break; }
                if (chassis) { restPosition = chassis.localPosition; restRotation = chassis.localRotation; }
            }
            // Prepares an outbound trip at the route start; Returning keeps its default.
            if (driveOnPlay && route && route.points.Count > 1)
            {
                body.position = route.Position(0f) + Vector3.up * groundOffset;
                body.rotation = Quaternion.LookRotation(route.Direction(0f)) * Quaternion.Euler(0f, modelYawOffset, 0f);
                prepared = true;
            }
        }

        /// <summary>
        /// Radius is the CharacterController radius scaled by the larger horizontal scale, else
        /// 0.4. Example: overhang 2.6, radius 0.4, gap 0.8 and the farmer 6 ahead give 2.2.
        /// </summary>
        public float FarmerClearance(Vector3 position, Vector3 forward)
        {
            if (!farmer) return float.PositiveInfinity;
            CharacterController cc = farmer.GetComponent<CharacterController>();
            float radius = cc ? cc.radius * Mathf.Max(farmer.lossyScale.x, farmer.lossyScale.z) : 0.4f;
            Vector3 delta = farmer.position - position;
            float ahead = Vector3.Dot(delta, forward);
            float side = Mathf.Abs(Vector3.Dot(delta, Vector3.Cross(Vector3.up, forward)));
            if (Mathf.Abs(delta.y) > 3f || side > truckHalfWidth + radius + 0.2f || ahead < -frontOverhang) return float.PositiveInfinity;
            return Mathf.Max(0f, ahead - frontOverhang - radius - stopGap);
        }

        void FixedUpdate()
        {
            if (!prepared || Finished) return;
            float remaining = route.Length - travelled;
            Vector3 forward = TripDirection(travelled);
            float clearance = FarmerClearance(body.position, forward);
            // Also checks along the heading 1.5 further on, to catch a farmer around a bend.
            clearance = Mathf.Min(clearance, FarmerClearance(body.position, TripDirection(travelled + 1.5f)));
            float stopDistance = CurrentSpeed * CurrentSpeed / (2f * Mathf.Max(0.1f, braking));
            // Stopping distance is v²/2b: 2.2 m/s with braking 4 gives 0.605, so the truck waits
            // below 1.805. Chickens are applied afterwards, so they never set this flag.
            WaitingForFarmer = clearance < stopDistance + 1.2f;
            if (chickens)
                clearance = Mathf.Min(clearance, Mathf.Min(
                    chickens.Clearance(body.position, forward),
                    chickens.Clearance(body.position, TripDirection(travelled + 1.5f))));
            float curve = Vector3.Angle(forward, TripDirection(travelled + 2f));
            // Slows with the turn over the next 2 m, down to 25% of cruise at 75° or more.
            float target = cruiseSpeed * Mathf.Lerp(1f, 0.25f, Mathf.Clamp01(curve / 75f));
            target = Mathf.Min(target, Mathf.Sqrt(2f * braking * Mathf.Max(0f, remaining)));
            // sqrt(2·b·d) is the speed from which braking stops exactly at the route end or the
            // obstacle.
            target = Mathf.Min(target, Mathf.Sqrt(2f * braking * clearance));
            CurrentSpeed = Mathf.MoveTowards(CurrentSpeed, target, (target < CurrentSpeed ? braking : acceleration) * Time.fixedDeltaTime);
            // The step never passes the route end or the clearance.
            float step = Mathf.Min(CurrentSpeed * Time.fixedDeltaTime, remaining, clearance);
            if (step < 0.00001f)
            {
                CurrentSpeed = 0f;
                // A truck held 0.02 or less from the end counts as finished.
                if (remaining < 0.02f) Finished = true;
                return;
            }
            travelled += step;
            // Counts wheel turns as distance over circumference.
            wheelPhase += step / (Mathf.PI * 2f * Mathf.Max(0.05f, wheelRadius));
            body.MovePosition(TripPosition(travelled) + Vector3.up * groundOffset);
            body.MoveRotation(Quaternion.LookRotation(TripDirection(travelled)) * Quaternion.Euler(0f, modelYawOffset, 0f));
            if (remaining - step < 0.005f) { Finished = true; CurrentSpeed = 0f; }
        }

        void LateUpdate()
        {
            if (!visualAnimator || !bounceClip || !chassis) return;
            // Full bounce at 0.8 m/s or faster, changing by 3 per second.
            bounceWeight = Mathf.MoveTowards(bounceWeight, Mathf.Clamp01(CurrentSpeed / 0.8f), Time.deltaTime * 3f);
            bounceClip.SampleAnimation(visualAnimator.gameObject, Mathf.Repeat(wheelPhase, 1f) * bounceClip.length);
            // Blends from the rest pose toward the sampled pose, so a stopped truck sits at rest.
            chassis.localPosition = Vector3.Lerp(restPosition, chassis.localPosition, bounceWeight);
            chassis.localRotation = Quaternion.Slerp(restRotation, chassis.localRotation, bounceWeight);
        }
    }
}
