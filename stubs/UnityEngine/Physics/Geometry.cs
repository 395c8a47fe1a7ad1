// Stand-in for Unity's Mesh, MeshFilter, Renderer and MeshRenderer: mesh data with bounds and normals, world bounds, materials, render flags.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0], normals = new Vector3[0];
        Color[] cols = new Color[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        Bounds m_Bounds;
        internal int version;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value?.Clone() ?? new Vector3[0]; version++; } }
        /// <summary>
        /// Arrays of any length are kept here, while Unity rejects a colors array whose length
        /// differs from the vertex count and logs an error instead of assigning it.
        /// </summary>
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value?.Clone() ?? new Color[0]; }
        public int[] triangles { get => AllTriangles(); set { subs = new List<int[]> { (int[])value?.Clone() ?? new int[0] }; Changed(); } }
        public Bounds bounds => m_Bounds;

        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); if (value > 0 && subs.Count > value) subs.RemoveRange(value, subs.Count - value); Changed(); }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();

        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (submesh < 0 || submesh >= subs.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            subs[submesh] = triangles?.ToArray() ?? new int[0];
            Changed();
        }

        void Changed() { version++; RecalculateBounds(); }

        internal int[] AllTriangles()
        {
            var all = new List<int>();
            foreach (var s in subs) all.AddRange(s);
            return all.ToArray();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            m_Bounds = b;
        }

        // Area-weighted face normals (Unity's clockwise winding) summed at each vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = AllTriangles();
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                if ((uint)a >= n.Length || (uint)b >= n.Length || (uint)c >= n.Length) continue;
                var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        [NonSerialized] MaterialPropertyBlock block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        // World AABB of the MeshFilter's mesh; a point at the transform when there is no mesh.
        public Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                var mesh = f ? f.sharedMesh : null;
                return mesh ? Geo.ToWorld(mesh.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
            }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value?.Clone() ?? new Material[0];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) block = null;
            else (block ??= new MaterialPropertyBlock()).CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
    }

    public class MeshRenderer : Renderer { }
}
