/*
 * Hides registered grass and decoration MeshRenderers that are farther than their draw distance
 * from all game cameras by setting forceRenderingOff, and Restore puts back each renderer's own
 * flag. Rebuild gathers renderers under the root lists, and it runs on enable only in play mode.
 * LateUpdate collects camera positions every updateInterval seconds of unscaled time and passes
 * them to Evaluate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltatix
{
    public sealed class DetailDistanceCulling : MonoBehaviour
    {
        [Header("Draw distances, in metres")]
        [Min(10f)] public float grassDistance = 55f;
        [Min(10f)] public float decorationDistance = 70f;
        [Tooltip("Extra distance before hiding prevents flicker near the limit.")]
        [Min(0f)] public float hysteresis = 4f;
        [Range(.05f, 1f)] public float updateInterval = .2f;

        public Transform[] grassRoots;
        public Transform[] decorationRoots;
        readonly List<Entry> entries = new List<Entry>();
        float nextCheck;
        Camera[] cameras = new Camera[8];
        readonly List<Vector3> positions = new List<Vector3>();
        public int TargetCount => entries.Count;

        /// <summary>
        /// original holds the renderer's forceRenderingOff as it was found. A renderer that was
        /// already switched off therefore stays off and is restored to that state.
        /// </summary>
        sealed class Entry { public MeshRenderer renderer; public bool grass, original, hidden; }

        void OnEnable() { if (Application.isPlaying) Rebuild(); nextCheck = 0f; }

        [ContextMenu("Refresh decoration targets")]
        public void Rebuild()
        {
            Restore(); entries.Clear();
            var seen = new HashSet<MeshRenderer>();
            // Grass is collected first, so a renderer under both kinds of root is culled at the
            // grass distance.
            Collect(grassRoots, true, seen); Collect(decorationRoots, false, seen);
        }

        void Collect(Transform[] roots, bool grass, HashSet<MeshRenderer> seen)
        {
            if (roots == null) return;
            foreach (Transform r in roots)
            {
                if (!r) continue;
                foreach (MeshRenderer mr in r.GetComponentsInChildren<MeshRenderer>(true))
                    if (seen.Add(mr)) entries.Add(new Entry { renderer = mr, grass = grass, original = mr.forceRenderingOff });
            }
        }

        void LateUpdate()
        {
            if (Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + updateInterval;
            int count = Camera.allCamerasCount;
            if (cameras.Length < count) cameras = new Camera[count];
            count = Camera.GetAllCameras(cameras);
            positions.Clear();
            for (int i = 0; i < count; i++)
                if (cameras[i] && cameras[i].cameraType == CameraType.Game) positions.Add(cameras[i].transform.position);
            Evaluate(positions);
        }

        public void Evaluate(IList<Vector3> views)
        {
            foreach (Entry e in entries)
            {
                if (!e.renderer) continue;
                // This is the hysteresis. A shown renderer only hides beyond limit + hysteresis,
                // and a hidden one only reappears inside limit. With 55 and 4, grass stays shown
                // out to 59 m, but once hidden it must come back within 55 m.
                float limit = (e.grass ? grassDistance : decorationDistance) + (e.hidden ? 0f : hysteresis);
                // With no game cameras, everything is shown.
                bool visible = views.Count == 0;
                Bounds b = e.renderer.bounds;
                // Distance is measured to the nearest point of the bounds (zero inside them) and
                // compared squared. Any one camera within range keeps the renderer visible.
                for (int i = 0; i < views.Count && !visible; i++) visible = b.SqrDistance(views[i]) <= limit * limit;
                e.hidden = !visible;
                e.renderer.forceRenderingOff = e.original || e.hidden;
            }
        }

        public void Restore() { foreach (Entry e in entries) if (e.renderer) e.renderer.forceRenderingOff = e.original; }
        void OnDisable() { Restore(); }
        void OnDestroy() { Restore(); }
    }
}
