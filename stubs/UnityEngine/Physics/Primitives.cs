// Stand-in for the meshes and components Unity gives GameObject.CreatePrimitive: unit Cube, Sphere and Cylinder with renderer and collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Primitives
    {
        static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material material;
        internal static void Clear() { meshes.Clear(); material = null; }

        internal static void Build(GameObject go, PrimitiveType type)
        {
            if (!meshes.TryGetValue(type, out var mesh) || !mesh) meshes[type] = mesh = Make(type);
            if (!material) material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (type == PrimitiveType.Cube) { var box = go.AddComponent<BoxCollider>(); box.center = Vector3.zero; box.size = Vector3.one; }
            else if (type == PrimitiveType.Sphere) { var ball = go.AddComponent<SphereCollider>(); ball.center = Vector3.zero; ball.radius = 0.5f; }
            else if (type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
        }

        static Mesh Make(PrimitiveType type)
        {
            var v = new List<Vector3>(); var t = new List<int>();
            // Adds the quad a-b-c-d (in order around it), wound so its face normal points along `outward`.
            void Quad(int a, int b, int c, int d, Vector3 outward)
            {
                foreach (var (p, q, r) in new[] { (a, b, c), (a, c, d) })
                {
                    var n = Vector3.Cross(v[q] - v[p], v[r] - v[p]);
                    if (n.sqrMagnitude < 1e-12f) continue;
                    t.Add(p); if (Vector3.Dot(n, outward) >= 0f) { t.Add(q); t.Add(r); } else { t.Add(r); t.Add(q); }
                }
            }
            if (type == PrimitiveType.Cube)
            {
                for (int i = 0; i < 6; i++)
                {
                    var n = (i % 3 == 0 ? Vector3.right : i % 3 == 1 ? Vector3.up : Vector3.forward) * (i < 3 ? 0.5f : -0.5f);
                    Vector3 u = new Vector3(n.y, n.z, n.x), w = new Vector3(n.z, n.x, n.y);
                    int k = v.Count;
                    v.Add(n - u - w); v.Add(n + u - w); v.Add(n + u + w); v.Add(n - u + w);
                    Quad(k, k + 1, k + 2, k + 3, n);
                }
            }
            else
            {
                // A profile (radius, height) from bottom to top turned around the y axis.
                var profile = new List<(float r, float y)>();
                if (type == PrimitiveType.Sphere)
                    for (int i = 0; i <= 12; i++) { float a = MathF.PI * (i / 12f - 0.5f); profile.Add((0.5f * MathF.Cos(a), 0.5f * MathF.Sin(a))); }
                else profile.AddRange(new[] { (0f, -1f), (0.5f, -1f), (0.5f, -1f), (0.5f, 1f), (0.5f, 1f), (0f, 1f) });
                const int sides = 24;
                foreach (var (r, y) in profile)
                    for (int j = 0; j < sides; j++) { float a = 2f * MathF.PI * j / sides; v.Add(new Vector3(r * MathF.Cos(a), y, r * MathF.Sin(a))); }
                for (int i = 0; i + 1 < profile.Count; i++)
                {
                    float nr = profile[i + 1].y - profile[i].y, ny = profile[i].r - profile[i + 1].r;
                    for (int j = 0; j < sides; j++)
                    {
                        int j1 = (j + 1) % sides; float a = 2f * MathF.PI * (j + 0.5f) / sides;
                        Quad(i * sides + j, i * sides + j1, (i + 1) * sides + j1, (i + 1) * sides + j, new Vector3(nr * MathF.Cos(a), ny, nr * MathF.Sin(a)));
                    }
                }
            }
            // No UV coordinates are set, unlike Unity's built-in primitive meshes, which carry
            // them.
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(v); mesh.triangles = t.ToArray();
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }
    }
}
