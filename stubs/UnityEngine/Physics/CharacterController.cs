// Stand-in for Unity's CharacterController (an upright capsule that walks, is stopped by walls, steps up, lands and falls) and Rigidbody (moves its transform).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stepOffset { get; set; } = 0.3f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool isGrounded { get; private set; }

        // The upright capsule in world space: centre c, radius r, full height h.
        void Dims(out Vector3 c, out float r, out float h)
        {
            var s = transform.lossyScale;
            c = transform.TransformPoint(center);
            r = Math.Abs(radius) * MaxAbs(s.x, s.z);
            h = Math.Max(Math.Abs(height * s.y), 2f * r);
        }

        internal override bool Round(out Vector3 a, out Vector3 b, out float r)
        {
            Dims(out var c, out r, out float h);
            a = c - Vector3.up * (h / 2f - r); b = c + Vector3.up * (h / 2f - r);
            return true;
        }

        // Horizontal part first (stopped by colliders the body above the step height would newly enter, sliding along an axis if
        // it can), then vertical: moving down or staying lands on the highest surface under the centre within the motion
        // (and the step height; while grounded also within a step below), moving up stops under a ceiling.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live || motion.magnitude < minMoveDistance) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            var others = Physics.Live(-1, QueryTriggerInteraction.Ignore, transform);
            Dims(out var c, out float r, out float h);
            float step = Math.Clamp(stepOffset, 0f, h), feet = c.y - h / 2f, dy = motion.y;
            var flat = new Vector3(motion.x, 0f, motion.z);
            if (flat.sqrMagnitude > 0f)
            {
                var moved = flat;
                if (Blocked(others, c, c + flat, r, h, step))
                {
                    flags |= CollisionFlags.Sides;
                    Vector3 x = new Vector3(flat.x, 0f, 0f), z = new Vector3(0f, 0f, flat.z);
                    if (Math.Abs(flat.z) > Math.Abs(flat.x)) (x, z) = (z, x);
                    moved = !Blocked(others, c, c + x, r, h, step) ? x : !Blocked(others, c, c + z, r, h, step) ? z : Vector3.zero;
                }
                c += moved; flat = moved;
            }
            if (dy <= 0f)
            {
                var from = new Vector3(c.x, feet + step, c.z);
                float reach = step - dy + (isGrounded ? step : 0f) + 1e-3f, ground = float.NegativeInfinity;
                foreach (var o in others)
                    if (o.Cast(from, Vector3.down, 0f, reach, out var hit) && hit.point.y > ground) ground = hit.point.y;
                if (ground > float.NegativeInfinity) { dy = ground - feet; flags |= CollisionFlags.Below; }
            }
            else
            {
                var top = new Vector3(c.x, c.y + h / 2f, c.z);
                foreach (var o in others)
                    if (o.Cast(top, Vector3.up, 0f, dy, out var hit) && hit.distance < dy) { dy = Math.Max(0f, hit.distance - 1e-3f); flags |= CollisionFlags.Above; }
            }
            transform.position = transform.position + flat + Vector3.up * dy;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        // The body above the step height at `to` meets a collider it did not already touch at `from`.
        static bool Blocked(List<Collider> others, Vector3 from, Vector3 to, float r, float h, float step)
        {
            float low = -h / 2f + step + r, high = h / 2f - r, rr = Math.Max(0f, r - 0.01f);
            low = Math.Min(low, high);
            foreach (var o in others)
                if (o.Touches(to + Vector3.up * low, to + Vector3.up * high, rr) && !o.Touches(from + Vector3.up * low, from + Vector3.up * high, rr)) return true;
            return false;
        }
    }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    // No simulation: the body is where its transform is, and moving it moves the transform.
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }
}
