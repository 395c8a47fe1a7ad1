/*
 * Lets the farmer take a full bucket at a well, pour it into an enclosure and return it, using the
 * R and Q keys. Carrying and a fill count of 0 or 1 go into the save through Capture and Restore.
 * Update refreshes the lists of wells and pens every 2 s, picks the well and pen in range every
 * 0.2 s, builds the hint, then handles keys. LateUpdate builds the bucket model lazily and uses
 * Reach, a two-bone arm solver also called by FarmerSupplies, to put both hands on the grip.
 * WaterWell only supplies a range check.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    // A two-handed water bucket with grips on both sides, kept through the normal save.
    public sealed class FarmerWaterBucket : MonoBehaviour
    {
        /// <summary>
        /// Fills is 1 for a full bucket and 0 for an empty one; Validate allows 1 only while
        /// carrying.
        /// </summary>
        [System.Serializable] public class State { public bool carrying; public int fills; }
        /// <summary>
        /// carryForward is raised to at least 0.6 when used, and gripWidth sets both the hand
        /// spacing and the bar length.
        /// </summary>
        [Header("Two-hand bucket grip")]
        public float carryForward = .68f, carryHeight = 1.3f, gripWidth = .48f;
        FarmerChickenCatching catcher;
        FarmerShippingBox shipping;
        WaterWell well;
        ChickenEnclosure nearby;
        float nextScan, nextDiscovery;
        WaterWell[] wells;
        ChickenEnclosure[] pens;
        Transform gripVisual, leftHandle, rightHandle, waterVisual;
        GameObject visual;
        Material wood, water;
        public bool Carrying { get; private set; }
        public int Fills { get; private set; }
        public string Hint { get; private set; } = "";
        public State Capture() => new State { carrying = Carrying, fills = Fills };
        public static void Validate(State s)
        {
            if (s != null && (s.fills < 0 || s.fills > 1 || (!s.carrying && s.fills != 0)))
                throw new System.Exception("Invalid water bucket");
        }
        /// <summary>
        /// Validates first, so a bad state throws before anything changes; null means no bucket.
        /// </summary>
        public void Restore(State s)
        {
            Validate(s);
            Carrying = s != null && s.carrying;
            Fills = s == null ? 0 : s.fills;
        }
        void Awake()
        {
            catcher = GetComponent<FarmerChickenCatching>();
            shipping = GetComponent<FarmerShippingBox>();
        }
        /// <summary>
        /// Refused while the supplies are busy, while chickens are held or while a box is carried.
        /// It also refills an emptied bucket that is still held, which the well hint offers.
        /// </summary>
        public bool Fill(WaterWell source)
        {
            if (GetComponent<FarmerSupplies>() && GetComponent<FarmerSupplies>().Busy)
                return false;
            if (!source || !source.Near(transform) || !catcher || !catcher.enabled || catcher.HeldCount > 0 ||
                (shipping && shipping.HasBox))
                return false;
            Carrying = true;
            Fills = 1;
            FarmSfx.UI("confirm");
            FarmSaveSystem.RequestSave();
            return true;
        }
        /// <summary>
        /// The bucket stays in hand but empty; a pen at water 0.999 or more counts as full.
        /// </summary>
        public bool Pour(ChickenEnclosure pen)
        {
            if (!Carrying || Fills < 1 || !pen || !pen.NearEntrance(transform) || pen.water >= .999f)
                return false;
            Fills = 0;
            pen.AddBucketWater();
            FarmSfx.UI("confirm");
            FarmSaveSystem.RequestSave();
            return true;
        }
        /// <summary>
        /// Works full or empty, and any water left is dropped with the bucket.
        /// </summary>
        public bool Return(WaterWell source)
        {
            if (!Carrying || !source || !source.Near(transform))
                return false;
            Carrying = false;
            Fills = 0;
            FarmSaveSystem.RequestSave();
            return true;
        }
        void Update()
        {
            if (!catcher || !catcher.enabled || FarmSaveSystem.Loading)
                return;
            // wells starts null, which forces the first search; later searches wait 2 s.
            if (wells == null || Time.time >= nextDiscovery)
            {
                nextDiscovery = Time.time + 2;
                wells = Object.FindObjectsByType<WaterWell>();
                pens = Object.FindObjectsByType<ChickenEnclosure>();
            }
            // Keeps the first match in array order, not the nearest one.
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + .2f;
                well = null;
                nearby = null;
                foreach (var found in wells)
                    if (found && found.isActiveAndEnabled && found.Near(transform))
                    {
                        well = found;
                        break;
                    }
                foreach (var pen in pens)
                    if (pen && pen.isActiveAndEnabled && pen.NearEntrance(transform))
                    {
                        nearby = pen;
                        break;
                    }
            }
            // Being near a well takes priority in the hint, as it does for the R key below.
            Hint = well ? (Carrying ? "R · Fill bucket    Q · Return bucket" : "R · Take a full water bucket (empty hands)") :
                Carrying ? (nearby && Fills > 0 ? "R · Pour water into " + nearby.Label : (Fills > 0 ? "Full bucket · Take it to a farm or cage" : "Empty bucket · Return to the well")) : "";
            if (MeltatixHUD.Modal || Time.timeScale <= 0 || Keyboard.current == null)
                return;
            if (Keyboard.current.rKey.wasPressedThisFrame)
            {
                if (well)
                    Fill(well);
                else if (nearby)
                    Pour(nearby);
            }
            if (Keyboard.current.qKey.wasPressedThisFrame && well)
                Return(well);
        }

        // Places an arm's own hand at a bucket grip, bending the elbow toward the pole.
        internal static void Reach(Transform hand, Vector3 target, Vector3 pole)
        {
            // Bails out unless the hand has a forearm and an upper arm above it.
            if (!hand || !hand.parent || !hand.parent.parent)
                return;
            var forearm = hand.parent;
            var upper = forearm.parent;
            // Only rigs whose bones are named UpperArm and Forearm are bent; any other hierarchy
            // is left alone.
            if (!forearm.name.StartsWith("Forearm") || !upper.name.StartsWith("UpperArm"))
                return;
            Vector3 shoulder = upper.position;
            float shoulderToElbow = Vector3.Distance(shoulder, forearm.position);
            float elbowToHand = Vector3.Distance(forearm.position, hand.position);
            Vector3 direction = target - shoulder;
            // Distance is clamped just under the full arm length so a shoulder–elbow–hand triangle
            // always exists.
            float reach = Mathf.Clamp(direction.magnitude, .01f, shoulderToElbow + elbowToHand - .001f);
            Vector3 normal = direction.normalized;
            Vector3 bendPole = Vector3.ProjectOnPlane(pole - shoulder, normal).normalized;
            // Cosine rule: with both bones 0.3 and reach 0.4, the elbow projects 0.2 along the
            // line to the target and sits 0.224 off it, toward the pole.
            float fromShoulder = (shoulderToElbow * shoulderToElbow - elbowToHand * elbowToHand + reach * reach) / (2 * reach);
            float radius = Mathf.Sqrt(Mathf.Max(0, shoulderToElbow * shoulderToElbow - fromShoulder * fromShoulder));
            Vector3 elbow = shoulder + normal * fromShoulder + bendPole * radius;
            // The upper arm turns first, because the forearm and hand positions used next depend
            // on it.
            upper.rotation = Quaternion.FromToRotation(forearm.position - shoulder, elbow - shoulder) * upper.rotation;
            forearm.rotation = Quaternion.FromToRotation(hand.position - forearm.position, target - forearm.position) * forearm.rotation;
        }

        void LateUpdate()
        {
            if (Carrying && !visual)
                BuildVisual();
            if (!visual)
                return;
            visual.SetActive(Carrying);
            if (!Carrying)
                return;
            var left = catcher ? catcher.leftHand : null;
            var right = catcher ? catcher.rightHand : null;
            // Nudges the grip by 30% of how far the hands' average height sits from 1.5 above the
            // feet, clamped to ±0.035; at 1.6 the nudge is 0.03.
            float gripHeightOffset = left && right
                ? Mathf.Clamp(((left.position.y + right.position.y) * .5f - transform.position.y - 1.5f) * .3f, -.035f, .035f)
                : 0;
            Vector3 center = transform.position + transform.forward * Mathf.Max(.6f, carryForward) + Vector3.up * (carryHeight + gripHeightOffset);
            float half = gripWidth * .5f;
            // Poles 0.9 units to each side and up bend the elbows outward.
            Reach(left, center - transform.right * half, transform.position - transform.right * .9f + Vector3.up * .9f);
            Reach(right, center + transform.right * half, transform.position + transform.right * .9f + Vector3.up * .9f);
            // The model's grip bar is at local y 0.36, so lowering the bucket by 0.36 puts the bar
            // at the hands.
            visual.transform.SetPositionAndRotation(center - Vector3.up * .36f, transform.rotation);
            // Bar and handles follow gripWidth each frame, so changes made in the inspector show
            // at once.
            gripVisual.localScale = new Vector3(gripWidth + .06f, .035f, .035f);
            leftHandle.localPosition = new Vector3(-half, .24f, 0);
            rightHandle.localPosition = new Vector3(half, .24f, 0);
            waterVisual.gameObject.SetActive(Fills > 0);
        }
        void BuildVisual()
        {
            visual = new GameObject("Carried water bucket");
            visual.transform.SetParent(transform, false);
            wood = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            wood.color = new Color(.42f, .26f, .13f);
            // Water copies the wood material and only changes its colour.
            water = new Material(wood);
            water.color = new Color(.25f, .65f, .76f);
            Part("Pail", PrimitiveType.Cylinder, new Vector3(0, 0, 0), new Vector3(.5f, .17f, .42f), wood);
            Part("Water", PrimitiveType.Cylinder, new Vector3(0, .174f, 0), new Vector3(.44f, .008f, .36f), water);
            Part("Handle left", PrimitiveType.Cube, new Vector3(-.17f, .24f, 0), new Vector3(.025f, .25f, .025f), wood);
            Part("Handle right", PrimitiveType.Cube, new Vector3(.17f, .24f, 0), new Vector3(.025f, .25f, .025f), wood);
            Part("Grip", PrimitiveType.Cube, new Vector3(0, .36f, 0), new Vector3(.35f, .035f, .035f), wood);
            // Finds the parts by the names Part gave them.
            gripVisual = visual.transform.Find("Grip");
            leftHandle = visual.transform.Find("Handle left");
            rightHandle = visual.transform.Find("Handle right");
            waterVisual = visual.transform.Find("Water");
        }
        void Part(string name, PrimitiveType type, Vector3 p, Vector3 scale, Material mat)
        {
            var part = GameObject.CreatePrimitive(type);
            part.name = name;
            part.transform.SetParent(visual.transform, false);
            part.transform.localPosition = p;
            part.transform.localScale = scale;
            // Disabled before the deferred Destroy so the collider stays out of physics for the
            // rest of the frame.
            part.GetComponent<Collider>().enabled = false;
            Destroy(part.GetComponent<Collider>());
            part.GetComponent<Renderer>().sharedMaterial = mat;
        }
        /// <summary>
        /// Materials made in code are not freed with the object, so both are destroyed here.
        /// </summary>
        void OnDestroy()
        {
            if (wood)
                Destroy(wood);
            if (water)
                Destroy(water);
        }
    }

    public sealed class WaterWell : MonoBehaviour
    {
        public float useDistance = 2.5f;
        /// <summary>
        /// In range only when strictly closer than useDistance; a missing player is never near. The
        /// gizmo draws this radius.
        /// </summary>
        public bool Near(Transform player) => player && Vector3.Distance(player.position, transform.position) < useDistance;
        void OnDrawGizmosSelected() { Gizmos.color = Color.cyan; Gizmos.DrawWireSphere(transform.position, useDistance); }
    }
}
