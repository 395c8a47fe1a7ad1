// Stand-in for Unity's Physics queries (rays, sphere sweeps, overlaps) over the live colliders, with RaycastHit and the query enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        Vector3 m_Point, m_Normal; float m_Distance; Collider m_Collider;
        internal RaycastHit(Collider c, Vector3 p, Vector3 n, float d) { m_Collider = c; m_Point = p; m_Normal = n; m_Distance = d; }
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        /// <summary>
        /// Always the collider's transform; Unity's RaycastHit.transform gives the attached
        /// Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform => m_Collider ? m_Collider.transform : null;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = -5;
        static readonly List<Collider> all = new List<Collider>();
        internal static void Register(Collider c) => all.Add(c);
        internal static void Clear() => all.Clear();

        // Enabled colliders on active objects whose layer is in the mask, triggers as asked, optionally not under `skip`.
        internal static List<Collider> Live(int mask, QueryTriggerInteraction q, Transform skip = null)
        {
            all.RemoveAll(c => c == null);
            var list = new List<Collider>();
            // UseGlobal keeps triggers just like Collide, and only Ignore drops them; there is no
            // queriesHitTriggers setting to change this as Unity has.
            foreach (var c in all)
                if (c.Live && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && (skip == null || !c.transform.IsChildOf(skip))) list.Add(c);
            return list;
        }

        internal static List<RaycastHit> Cast(Vector3 o, Vector3 d, float r, float max, int mask, QueryTriggerInteraction q, Transform skip = null)
        {
            var hits = new List<RaycastHit>();
            d = d.normalized;
            if (d.sqrMagnitude == 0f || max < 0f) return hits;
            foreach (var c in Live(mask, q, skip))
                if (c.Cast(o, d, r, max, out var hit)) hits.Add(hit);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Hits are sorted nearest first here and then cut to the array's length; Unity leaves
            // the order of RaycastNonAlloc results undefined, so calling code must not rely on it.
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>
        /// Hits come back sorted by distance here; Unity's SphereCastAll returns them in no
        /// guaranteed order.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, Math.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Live(layerMask, queryTriggerInteraction).FindAll(c => c.Touches(position, position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Live(layerMask, queryTriggerInteraction))
                if (n < results.Length && c.Touches(position, position, radius)) results[n++] = c;
            return n;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = Box.Make(center, orientation, new Vector3(Math.Abs(halfExtents.x), Math.Abs(halfExtents.y), Math.Abs(halfExtents.z)));
            return Live(layerMask, queryTriggerInteraction).FindAll(c => c.Touches(box)).ToArray();
        }
    }

    // An oriented box: centre, unit axes x/y/z and half extents h.
    internal struct Box
    {
        internal Vector3 c, h, x, y, z;
        internal static Box Make(Vector3 c, Quaternion q, Vector3 h) => new Box { c = c, h = h, x = q * Vector3.right, y = q * Vector3.up, z = q * Vector3.forward };
        internal Vector3 Ax(int i) => i == 0 ? x : i == 1 ? y : z;
        internal float H(int i) => i == 0 ? h.x : i == 1 ? h.y : h.z;
        internal Vector3 Local(Vector3 p) { var d = p - c; return new Vector3(Vector3.Dot(d, x), Vector3.Dot(d, y), Vector3.Dot(d, z)); }
        internal Vector3 Closest(Vector3 p)
        {
            var l = Local(p);
            return c + x * Math.Clamp(l.x, -h.x, h.x) + y * Math.Clamp(l.y, -h.y, h.y) + z * Math.Clamp(l.z, -h.z, h.z);
        }
        internal float Reach(Vector3 axis) => h.x * Math.Abs(Vector3.Dot(x, axis)) + h.y * Math.Abs(Vector3.Dot(y, axis)) + h.z * Math.Abs(Vector3.Dot(z, axis));
        internal Vector3 Extent => new Vector3(Reach(Vector3.right), Reach(Vector3.up), Reach(Vector3.forward));

        // Separating-axis test between two oriented boxes.
        internal static bool Overlap(in Box a, in Box b)
        {
            var d = b.c - a.c;
            for (int i = 0; i < 3; i++)
            {
                if (Apart(a, b, d, a.Ax(i)) || Apart(a, b, d, b.Ax(i))) return false;
                for (int j = 0; j < 3; j++)
                {
                    var l = Vector3.Cross(a.Ax(i), b.Ax(j));
                    if (l.sqrMagnitude > 1e-8f && Apart(a, b, d, l)) return false;
                }
            }
            return true;
        }
        static bool Apart(in Box a, in Box b, Vector3 d, Vector3 l) => Math.Abs(Vector3.Dot(d, l)) > a.Reach(l) + b.Reach(l) + 1e-6f;
    }

    // Ray, segment and triangle geometry used by the colliders.
    internal static class Geo
    {
        const float Eps = 1e-9f;

        internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a; float l = Vector3.Dot(ab, ab);
            return l < Eps ? a : a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / l, 0f, 1f);
        }

        internal static float SegSegSqr(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s, t;
            if (a <= Eps && e <= Eps) return r.sqrMagnitude;
            if (a <= Eps) { s = 0f; t = Math.Clamp(f / e, 0f, 1f); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Eps) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > Eps ? Math.Clamp((b * f - c * e) / den, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                    else if (t > 1f) { t = 1f; s = Math.Clamp((b - c) / a, 0f, 1f); }
                }
            }
            return (p1 + d1 * s - (p2 + d2 * t)).sqrMagnitude;
        }

        internal static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b; float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c; float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }

        // Whether segment a-b comes within r of a convex set given by its closest-point function (alternating projections).
        internal static bool Near(Vector3 a, Vector3 b, Func<Vector3, Vector3> closest, float r)
        {
            var p = OnSegment(closest((a + b) * 0.5f), a, b);
            for (int i = 0; i < 24; i++)
            {
                var q = closest(p);
                if ((q - p).sqrMagnitude <= r * r) return true;
                var next = OnSegment(q, a, b);
                if ((next - p).sqrMagnitude < 1e-12f) break;
                p = next;
            }
            return false;
        }

        // Rays start outside the shape to hit it (an origin inside misses, as in Unity); d is unit length.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            var m = o - c; float b = Vector3.Dot(m, d), k = Vector3.Dot(m, m) - r * r, disc = b * b - k;
            t = 0f;
            if (k <= 0f || b > 0f || disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            return true;
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = default;
            if ((o - OnSegment(o, a, b)).sqrMagnitude < r * r) return false;
            if (RaySphere(o, d, a, r, out float ta)) { t = ta; n = (o + d * ta - a) / r; }
            if (RaySphere(o, d, b, r, out float tb) && tb < t) { t = tb; n = (o + d * tb - b) / r; }
            var ab = b - a; float len = ab.magnitude;
            if (len > 1e-6f)
            {
                var u = ab / len; var oa = o - a;
                Vector3 op = oa - u * Vector3.Dot(oa, u), dp = d - u * Vector3.Dot(d, u);
                float A = Vector3.Dot(dp, dp), B = Vector3.Dot(op, dp), C = Vector3.Dot(op, op) - r * r, disc = B * B - A * C;
                if (A > Eps && disc >= 0f)
                {
                    float tc = (-B - MathF.Sqrt(disc)) / A, s = Vector3.Dot(oa + d * tc, u);
                    if (tc >= 0f && tc < t && s >= 0f && s <= len) { t = tc; n = (op + dp * tc) / r; }
                }
            }
            return t < float.PositiveInfinity;
        }

        internal static bool RayBox(in Box box, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            var lo = box.Local(o); var ld = new Vector3(Vector3.Dot(d, box.x), Vector3.Dot(d, box.y), Vector3.Dot(d, box.z));
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, side = 0f; int axis = -1;
            t = 0f; n = default;
            for (int i = 0; i < 3; i++)
            {
                float oi = At(lo, i), di = At(ld, i), hi = box.H(i);
                if (Math.Abs(di) < Eps) { if (Math.Abs(oi) > hi) return false; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; side = di > 0f ? -1f : 1f; }
                tmax = Math.Min(tmax, t2);
            }
            if (axis < 0 || tmin > tmax || tmin < 0f) return false;
            t = tmin; n = box.Ax(axis) * side;
            return true;
        }

        // A sphere of radius r (0: a ray) swept against a triangle's front face (Unity's clockwise winding, normal Cross(b - a, c - a)), then its edges.
        internal static bool SweepTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = Vector3.Cross(b - a, c - a).normalized;
            float dn = Vector3.Dot(d, n);
            if (dn >= 0f) return false;
            float tp = (r - Vector3.Dot(o - a, n)) / dn;
            var q = o + d * tp - n * r;
            if (tp >= 0f && Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, q - b), n) >= 0f
                && Vector3.Dot(Vector3.Cross(a - c, q - c), n) >= 0f) { t = tp; return true; }
            if (r <= 0f) return false;
            Edge(o, d, r, a, b, ref t, ref n); Edge(o, d, r, b, c, ref t, ref n); Edge(o, d, r, c, a, ref t, ref n);
            return t < float.PositiveInfinity;
        }

        static void Edge(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, ref float t, ref Vector3 n)
        {
            if (RayCapsule(o, d, a, b, r, out float te, out var ne) && te < t) { t = te; n = ne; }
        }

        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        // Narrows [t0, t1] along the ray to the part inside the box lo-hi.
        internal static bool Clip(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, ref float t0, ref float t1)
        {
            for (int i = 0; i < 3; i++)
            {
                float oi = At(o, i), di = At(d, i);
                if (Math.Abs(di) < Eps) { if (oi < At(lo, i) || oi > At(hi, i)) return false; continue; }
                float a = (At(lo, i) - oi) / di, b = (At(hi, i) - oi) / di;
                if (a > b) (a, b) = (b, a);
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            }
            return t0 <= t1;
        }

        internal static Bounds ToWorld(Bounds local, Matrix4x4 m)
        {
            Vector3 lo = local.min, hi = local.max;
            var b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return b;
        }
    }

    internal static partial class EngineHooks
    {
        static partial void ResetPhysics() { Physics.Clear(); Primitives.Clear(); }
    }
}
