/*
 * Spawns a short-lived burst of nine feathers at a point and animates it until it removes itself.
 * Emit makes a root object carrying this component, with child quads that share one mesh and one
 * material, and gives each feather a random start velocity. Update then moves and spins the
 * feathers under gentle gravity, shrinks them after 0.65 seconds and destroys the whole burst
 * after 1.3 seconds.
 */
using UnityEngine;

namespace Meltatix
{
    /// A small procedural burst of feathers for a chicken hit. Spawned at the impact point;
    /// the feathers drift, spin and shrink, and the burst removes itself after ~1.3s.
    /// Runs under the Universal Render Pipeline.
    public sealed class ChickenFeatherPuff : MonoBehaviour
    {
        /// <summary>
        /// Built on first use and shared by every puff, so later bursts create no new meshes or
        /// materials.
        /// </summary>
        static Mesh mesh; static Material material;
        readonly Transform[] feathers = new Transform[9]; readonly Vector3[] velocity = new Vector3[9];
        float age;

        public static void Emit(Vector3 position)
        {
            ChickenAudio.Puff(position);

            if (!mesh)
            {
                mesh = new Mesh { name = "Tiny feather diamond" };
                mesh.vertices = new[] { new Vector3(0,0,-.5f), new Vector3(-.2f,0,0), new Vector3(0,0,.5f), new Vector3(.2f,0,0) };
                // Each triangle is listed in both windings, so the flat diamond shows from either
                // side without a double-sided shader.
                mesh.triangles = new[] { 0,1,2, 0,2,3, 2,1,0, 3,2,0 };
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
            }
            if (!material) { material = new Material(Shader.Find("Universal Render Pipeline/Unlit")); material.SetColor("_BaseColor", new Color(1f, .94f, .76f)); }
            var root = new GameObject("Brief feather puff"); root.transform.position = position;
            var e = root.AddComponent<ChickenFeatherPuff>();
            for (int i = 0; i < e.feathers.Length; ++i)
            {
                var go = new GameObject("Feather"); go.transform.SetParent(root.transform, false);
                go.transform.localScale = Vector3.one * Random.Range(.12f, .22f); go.transform.rotation = Random.rotation;
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = material; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // The vertical speed lies between 0 and 1.8, so feathers first rise or float
                // before the 0.7 gravity pulls them down.
                e.feathers[i] = go.transform; e.velocity[i] = Random.insideUnitSphere * .9f + Vector3.up * .9f;
            }
        }

        void Update()
        {
            age += Time.deltaTime;
            for (int i = 0; i < feathers.Length; ++i)
            {
                velocity[i] += Vector3.down * Time.deltaTime * .7f; feathers[i].localPosition += velocity[i] * Time.deltaTime;
                feathers[i].Rotate(70 * Time.deltaTime, 110 * Time.deltaTime, 30 * Time.deltaTime);
                // Over the last 0.65 seconds the scale falls by about exp(-3.25), roughly 4% of
                // its size, just before the burst is destroyed.
                if (age > .65f) feathers[i].localScale *= Mathf.Exp(-Time.deltaTime * 5);
            }
            if (age > 1.3f) Destroy(gameObject);
        }
    }
}
