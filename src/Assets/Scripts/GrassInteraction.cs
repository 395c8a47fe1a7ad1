/*
 * Rescans the scene every two seconds of unscaled time for FarmerMovement and ChickenAnimation
 * objects. Each frame it writes the positions of up to 16 active ones, with their radius in w, to
 * a global shader array along with a count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltatix
{
    // Supplies moving actor positions to the grass shader.
    public sealed class GrassInteraction : MonoBehaviour
    {
        static readonly int Count = Shader.PropertyToID("_GrassInteractorCount");
        static readonly int Positions = Shader.PropertyToID("_GrassInteractors");
        [Min(.1f)] public float farmerRadius = .8f;
        [Min(.1f)] public float chickenRadius = .38f;
        readonly List<Transform> actors = new List<Transform>();
        /// <summary>
        /// This list runs parallel to actors. true marks a farmer, which selects farmerRadius
        /// instead of chickenRadius.
        /// </summary>
        readonly List<bool> farmerFlags = new List<bool>();
        readonly Vector4[] positions = new Vector4[16];
        float nextScan;

        void OnEnable() { nextScan = 0f; }

        void LateUpdate()
        {
            if (Time.unscaledTime >= nextScan)
            {
                nextScan = Time.unscaledTime + 2f;
                actors.Clear(); farmerFlags.Clear();
                foreach (FarmerMovement f in FindObjectsByType<FarmerMovement>()) { actors.Add(f.transform); farmerFlags.Add(true); }
                foreach (ChickenAnimation c in FindObjectsByType<ChickenAnimation>()) { actors.Add(c.transform); farmerFlags.Add(false); }
            }

            int filled = 0;
            for (int i = 0; i < actors.Count && filled < positions.Length; i++)
            {
                if (!actors[i] || !actors[i].gameObject.activeInHierarchy) continue;
                Vector3 p = actors[i].position;
                positions[filled++] = new Vector4(p.x, p.y, p.z, farmerFlags[i] ? farmerRadius : chickenRadius);
            }
            // The full 16-entry array is sent every frame. Slots past filled keep older values,
            // and the count tells the shader how many to read.
            Shader.SetGlobalVectorArray(Positions, positions);
            Shader.SetGlobalInt(Count, filled);
        }

        void OnDisable() { Shader.SetGlobalInt(Count, 0); }
    }
}
