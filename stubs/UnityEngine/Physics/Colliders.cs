// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: world-space shapes for the physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        protected Collider() { Physics.Register(this); }

        internal bool Live => m_Enabled && gameObject && gameObject.activeInHierarchy;

        // Round shapes (sphere, capsule, character controller) as a segment a-b with radius r.
        internal virtual bool Round(out Vector3 a, out Vector3 b, out float r) { a = b = default; r = 0f; return false; }

        // The ray (unit d) against the shape grown by r; origins inside miss.
        internal virtual bool Hit(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 n)
        {
            t = 0f; n = default;
            return Round(out var a, out var b, out float rr) && Geo.RayCapsule(o, d, a, b, rr + r, out t, out n) && t <= max;
        }

        // Whether the capsule p-q of radius r touches the shape (p == q: a sphere).
        internal virtual bool Touches(Vector3 p, Vector3 q, float r)
            => Round(out var a, out var b, out float rr) && Geo.SegSegSqr(a, b, p, q) <= (rr + r) * (rr + r);

        internal virtual bool Touches(Box box) => Round(out var a, out var b, out float r) && Geo.Near(a, b, box.Closest, r);

        // A ray (r = 0) or sphere sweep; a sweep starting in contact reports distance 0, point zero and the reversed direction.
        internal bool Cast(Vector3 o, Vector3 d, float r, float max, out RaycastHit hit)
        {
            hit = default;
            if (r > 0f && Touches(o, o, r)) { hit = new RaycastHit(this, Vector3.zero, -d, 0f); return true; }
            if (!Hit(o, d, r, max, out float t, out var n)) return false;
            hit = new RaycastHit(this, o + d * t - n * r, n, t);
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return Live && ray.direction.sqrMagnitude > 0f && Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo);
        }

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
        internal Bounds? MeshBounds { get { var f = GetComponent<MeshFilter>(); return f && f.sharedMesh ? f.sharedMesh.bounds : (Bounds?)null; } }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        bool m_Fitted;
        // Like Unity on adding the component: size and centre fit the mesh of the object's MeshFilter unless set.
        void Fit() { if (m_Fitted) return; m_Fitted = true; if (MeshBounds is Bounds b) { m_Center = b.center; m_Size = b.size; } }
        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public Vector3 size { get { Fit(); return m_Size; } set { Fit(); m_Size = value; } }

        internal Box World()
        {
            var t = transform; var s = Vector3.Scale(size, t.lossyScale);
            return Box.Make(t.TransformPoint(center), t.rotation, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f);
        }
        // A sweep meets the box grown by r with rounded edges: each face slab grown along its axis, and a capsule round each edge.
        internal override bool Hit(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 n)
        {
            var box = World(); t = float.PositiveInfinity; n = default;
            for (int i = 0; i < 3; i++)
            {
                var slab = box; slab.h += new Vector3(i == 0 ? r : 0f, i == 1 ? r : 0f, i == 2 ? r : 0f);
                if (Geo.RayBox(slab, o, d, out float ti, out var ni) && ti < t) { t = ti; n = ni; }
            }
            for (int e = 0; r > 0f && e < 12; e++)
            {
                int axis = e / 4; var u = box.Ax(axis); var v = box.Ax((axis + 1) % 3); var w = box.Ax((axis + 2) % 3);
                var mid = box.c + v * (box.H((axis + 1) % 3) * ((e & 1) != 0 ? 1f : -1f)) + w * (box.H((axis + 2) % 3) * ((e & 2) != 0 ? 1f : -1f));
                if (Geo.RayCapsule(o, d, mid - u * box.H(axis), mid + u * box.H(axis), r, out float ti, out var ni) && ti < t) { t = ti; n = ni; }
            }
            return t <= max;
        }
        internal override bool Touches(Vector3 p, Vector3 q, float r) => Geo.Near(p, q, World().Closest, r);
        internal override bool Touches(Box box) => Box.Overlap(World(), box);
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center; float m_Radius = 0.5f;
        bool m_Fitted;
        void Fit()
        {
            if (m_Fitted) return; m_Fitted = true;
            if (MeshBounds is Bounds b) { m_Center = b.center; m_Radius = Math.Max(b.extents.x, Math.Max(b.extents.y, b.extents.z)); }
        }
        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public float radius { get { Fit(); return m_Radius; } set { Fit(); m_Radius = value; } }

        internal override bool Round(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            a = b = transform.TransformPoint(center);
            r = Math.Abs(radius) * MaxAbs(s.x, MaxAbs(s.y, s.z));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool Round(out Vector3 a, out Vector3 b, out float r)
        {
            var t = transform; var s = t.lossyScale;
            var axis = t.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            r = Math.Abs(radius) * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Math.Max(0f, Math.Abs(height * along) * 0.5f - r);
            var c = t.TransformPoint(center);
            a = c - axis * half; b = c + axis * half;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh; bool m_MeshSet;
        // Until set, the mesh of the object's MeshFilter (as Unity assigns it when the component is added).
        public Mesh sharedMesh
        {
            // Until set, this follows whatever mesh the MeshFilter holds at the moment of the
            // call; Unity assigns the filter's mesh once when the collider is added, so later
            // changes to the filter do not carry over there.
            get { if (!m_MeshSet && !m_Mesh) { var f = GetComponent<MeshFilter>(); if (f) return f.sharedMesh; } return m_Mesh; }
            set { m_Mesh = value; m_MeshSet = true; }
        }

        // World-space triangles (3 corners each) and an XZ grid over them, rebuilt when the mesh or the transform changes.
        [NonSerialized] Vector3[] tri;
        [NonSerialized] Matrix4x4 key;
        [NonSerialized] Mesh keyMesh;
        [NonSerialized] int keyVersion, cols, mark;
        [NonSerialized] Vector3 lo, hi;
        [NonSerialized] List<int>[] cells;
        [NonSerialized] int[] stamp;
        [NonSerialized] List<int> found;

        bool Prepare()
        {
            var mesh = sharedMesh;
            if (!mesh) return false;
            var m = transform.localToWorldMatrix;
            if (tri != null && ReferenceEquals(keyMesh, mesh) && keyVersion == mesh.version && key.Equals(m)) return tri.Length > 0;
            key = m; keyMesh = mesh; keyVersion = mesh.version;
            var v = mesh.verts; var idx = mesh.AllTriangles(); var list = new List<Vector3>();
            for (int i = 0; i + 2 < idx.Length; i += 3)
            {
                if ((uint)idx[i] >= v.Length || (uint)idx[i + 1] >= v.Length || (uint)idx[i + 2] >= v.Length) continue;
                Vector3 a = m.MultiplyPoint3x4(v[idx[i]]), b = m.MultiplyPoint3x4(v[idx[i + 1]]), c = m.MultiplyPoint3x4(v[idx[i + 2]]);
                if (Vector3.Cross(b - a, c - a).sqrMagnitude < 1e-14f) continue;
                list.Add(a); list.Add(b); list.Add(c);
            }
            tri = list.ToArray();
            int n = tri.Length / 3;
            stamp = new int[n]; found ??= new List<int>();
            if (n == 0) return false;
            lo = hi = tri[0];
            foreach (var p in tri) { lo = Geo.Min(lo, p); hi = Geo.Max(hi, p); }
            cols = Math.Clamp((int)MathF.Sqrt(n / 2f), 1, 64);
            cells = new List<int>[cols * cols];
            for (int i = 0; i < n; i++)
            {
                Vector3 a = tri[3 * i], b = tri[3 * i + 1], c = tri[3 * i + 2];
                Each(Geo.Min(a, Geo.Min(b, c)), Geo.Max(a, Geo.Max(b, c)), k => (cells[k] ??= new List<int>()).Add(i));
            }
            return true;
        }

        int Cell(float v, float l, float h) => h - l < 1e-6f ? 0 : Math.Clamp((int)((v - l) / (h - l) * cols), 0, cols - 1);
        void Each(Vector3 min, Vector3 max, Action<int> act)
        {
            int x1 = Cell(max.x, lo.x, hi.x), z1 = Cell(max.z, lo.z, hi.z);
            for (int z = Cell(min.z, lo.z, hi.z); z <= z1; z++)
                for (int x = Cell(min.x, lo.x, hi.x); x <= x1; x++) act(z * cols + x);
        }

        // Triangles in the grid cells met by the box around p-q grown by r.
        List<int> Candidates(Vector3 p, Vector3 q, float r)
        {
            found.Clear(); mark++;
            var e = new Vector3(r, r, r); Vector3 min = Geo.Min(p, q) - e, max = Geo.Max(p, q) + e;
            if (min.x > hi.x || min.y > hi.y || min.z > hi.z || max.x < lo.x || max.y < lo.y || max.z < lo.z) return found;
            Each(min, max, k => { if (cells[k] != null) foreach (int i in cells[k]) if (stamp[i] != mark) { stamp[i] = mark; found.Add(i); } });
            return found;
        }

        internal override bool Hit(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = default;
            if (!Prepare()) return false;
            var e = new Vector3(r, r, r); float t0 = 0f, t1 = max;
            if (!Geo.Clip(o, d, lo - e, hi + e, ref t0, ref t1)) return false;
            foreach (int i in Candidates(o + d * t0, o + d * t1, r))
                if (Geo.SweepTriangle(o, d, r, tri[3 * i], tri[3 * i + 1], tri[3 * i + 2], out float ti, out var ni) && ti < t) { t = ti; n = ni; }
            return t <= max;
        }

        internal override bool Touches(Vector3 p, Vector3 q, float r)
        {
            if (!Prepare()) return false;
            foreach (int i in Candidates(p, q, r))
            {
                Vector3 a = tri[3 * i], b = tri[3 * i + 1], c = tri[3 * i + 2];
                if (Geo.Near(p, q, x => Geo.OnTriangle(x, a, b, c), r)) return true;
            }
            return false;
        }

        /// <summary>
        /// Overlap with a box tests only the mesh's world axis-aligned bounds, not its triangles,
        /// so a box near the surface but not touching it counts as overlapping; Unity tests against
        /// the mesh shape itself.
        /// </summary>
        internal override bool Touches(Box box)
            => Prepare() && Box.Overlap(Box.Make((lo + hi) * 0.5f, Quaternion.identity, (hi - lo) * 0.5f), box);
    }
}
