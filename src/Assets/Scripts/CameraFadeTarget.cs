/*
 * Makes groups of mesh renderers see-through while they block the camera's view of a focus point.
 * Each enabled target with no enabled ancestor target joins the static Active set, which the
 * obstruction camera walks every LateUpdate. The camera calls MightBlock as a cheap
 * combined-bounds gate, then Intersects for per-renderer segment tests, then Fade with the result.
 * Fade builds faded material copies through Prepare, swaps them in and eases their base-colour
 * alpha. Restore puts the original materials back, and OnDisable also destroys the copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltatix
{
    /// <summary>
    /// A cheap visibility proxy — walls, roof chutes, big trees, props.
    /// Add only the parts the farmer should be able to see through.
    /// </summary>
    public class CameraFadeTarget : MonoBehaviour
    {
        /// <summary>
        /// Static registry read by the camera each frame. Nested targets stay out of it, so only
        /// the outermost enabled target drives fading.
        /// </summary>
        public static readonly HashSet<CameraFadeTarget> Active = new HashSet<CameraFadeTarget>();
        private readonly List<Entry> entries = new List<Entry>();
        private float opacity = 1f;
        /// <summary>
        /// Start and goal opacity of the current ease. A new goal restarts the ease from the
        /// current opacity, so reversing mid-fade stays smooth.
        /// </summary>
        private float transitionStart = 1f;
        private float transitionGoal = 1f;
        /// <summary>
        /// Frame of the last combinedBounds rebuild; -1 forces a rebuild on the next MightBlock
        /// call.
        /// </summary>
        private int boundsFrame = -1;

        public Shader leafFadeShader;
        public Shader treeFadeShader;
        /// <summary>
        /// True while the faded copies are assigned. It makes the swap happen once per fade and
        /// stops Fade's early exit while copies remain.
        /// </summary>
        private bool swapped;
        private float transitionElapsed;
        private Renderer[] cachedRenderers;
        private MeshFilter[] filters;
        /// <summary>
        /// Index-aligned with cachedRenderers: each renderer's MeshFilter, and whether it counts as
        /// vegetation for padding.
        /// </summary>
        private bool[] foliageFlags;
        private Bounds combinedBounds;

        private Renderer[] Renderers
        {
            get
            {
                // An empty array is treated like an unset cache and fetched again, inactive
                // children included.
                if (cachedRenderers == null || cachedRenderers.Length == 0) cachedRenderers = GetComponentsInChildren<MeshRenderer>(true);
                return cachedRenderers;
            }
        }

        private bool HasParentOwner
        {
            get
            {
                // If any ancestor holds an enabled target, that ancestor owns the fade. This
                // component then stays out of Active and ignores Fade.
                for (var parent = transform.parent; parent; parent = parent.parent)
                {
                    var owner = parent.GetComponent<CameraFadeTarget>();
                    if (owner && owner.enabled) return true;
                }

                return false;
            }
        }

        private void OnEnable()
        {
            cachedRenderers = null;
            filters = null;
            boundsFrame = -1;
            if (!HasParentOwner) Active.Add(this);
        }

        private void CacheGeometry()
        {
            var renderers = Renderers;
            // The arrays are rebuilt only when the renderer count differs from the cached one.
            if (filters != null && filters.Length == renderers.Length) return;
            filters = new MeshFilter[renderers.Length];
            foliageFlags = new bool[renderers.Length];
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (!renderer) continue;
                filters[i] = renderer.GetComponent<MeshFilter>();
                var material = renderer.sharedMaterial;
                var shaderName = material ? material.shader.name : "";
                // Shaders whose name contains "Wind" or "Camera Fade" get the full padding in
                // Intersects.
                foliageFlags[i] = shaderName.Contains("Wind") || shaderName.Contains("Camera Fade");
            }
        }

        public bool MightBlock(Vector3 from, Vector3 focus, float padding)
        {
            var renderers = Renderers;
            if (renderers.Length == 0) return false;
            // Several probes test the same target each frame, so the combined world bounds are
            // rebuilt at most once per frame.
            if (boundsFrame != Time.frameCount)
            {
                var first = true;
                foreach (var renderer in renderers)
                {
                    if (!renderer) continue;
                    if (first)
                    {
                        combinedBounds = renderer.bounds;
                        first = false;
                    }
                    else combinedBounds.Encapsulate(renderer.bounds);
                }

                boundsFrame = Time.frameCount;
                if (first) return false;
            }

            var segmentBounds = new Bounds(from, Vector3.zero);
            segmentBounds.Encapsulate(focus);
            // Expand grows the total size, so doubling puts the padding on every side. Padding 1
            // around (0,0,0) to (0,0,10) gives a box from (-1,-1,-1) to (1,1,11).
            segmentBounds.Expand(Mathf.Max(0f, padding) * 2f);
            return combinedBounds.Intersects(segmentBounds);
        }

        private void Prepare()
        {
            // Built once; later fades reuse the same copies.
            if (entries.Count > 0) return;

            foreach (var renderer in Renderers)
            {
                if (!(renderer is MeshRenderer)) continue;
                var source = renderer.sharedMaterials;
                var faded = new Material[source.Length];
                var supported = true;
                // A renderer is faded only if every one of its materials uses one of the three
                // listed shaders. One missing or other material skips the whole renderer.
                for (var i = 0; i < source.Length; i++)
                {
                    var material = source[i];
                    // Toon wind is deliberately supported so tree/bush/shrub
                    // occlusion does not disappear the instant the tree sways.
                    if (!material || (material.shader.name != "Universal Render Pipeline/Lit" && material.shader.name != "Meltatix/Anime Leaf Wind" && material.shader.name != "Meltatix/Stylized Tree Wind")) { supported = false; break; }
                }

                if (!supported) continue;
                for (var i = 0; i < source.Length; i++)
                {
                    var sourceMaterial = source[i];
                    // Each copy keeps the source's properties and is hidden and never saved. The
                    // two wind shaders map to their fade shaders; anything else gets a shader
                    // loaded from Resources.
                    var copy = new Material(sourceMaterial) { hideFlags = HideFlags.HideAndDontSave };
                    if (sourceMaterial.shader.name == "Meltatix/Anime Leaf Wind") copy.shader = leafFadeShader;
                    else if (sourceMaterial.shader.name == "Meltatix/Stylized Tree Wind") copy.shader = treeFadeShader;
                    else copy.shader = Resources.Load<Shader>("CameraFadeSolid");
                    copy.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
                    faded[i] = copy;
                }

                entries.Add(new Entry { renderer = renderer, original = source, faded = faded });
            }
        }

        /// <summary>
        /// Tests the segment against each renderer in two stages: a world box check, then the
        /// mesh's local bounds with the segment moved into the renderer's space, which follows
        /// rotation more tightly. Segments shorter than 1 mm never block.
        /// </summary>
        public bool Intersects(Vector3 from, Vector3 to, float padding)
        {
            var delta = to - from;
            var length = delta.magnitude;
            if (length < 0.001f) return false;
            var ray = new Ray(from, delta / length);
            CacheGeometry();
            for (var i = 0; i < cachedRenderers.Length; i++)
            {
                var renderer = cachedRenderers[i];
                if (!renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                var filter = filters[i];
                if (!filter || !filter.sharedMesh) continue;
                // Vegetation gets the full padding. World targets use
                // only a negligible 8 cm margin, so open camera space never counts.
                var allowance = foliageFlags[i]
                    ? Mathf.Max(0f, padding)
                    : Mathf.Min(.08f, Mathf.Max(0f, padding));
                var worldBounds = renderer.bounds;
                worldBounds.Expand(allowance * 2f);
                // A renderer only counts if the camera is inside its box or the ray enters it more
                // than 10 cm before the segment end. Geometry right at the focus point is
                // therefore ignored.
                if (!worldBounds.Contains(from) && (!worldBounds.IntersectRay(ray, out var worldDistance) || worldDistance >= length - .1f)) continue;

                var rendererTransform = renderer.transform;
                var fromLocal = rendererTransform.worldToLocalMatrix.MultiplyPoint3x4(from);
                var dirLocal = rendererTransform.worldToLocalMatrix.MultiplyVector(delta / length);
                var box = filter.sharedMesh.bounds;
                var scale = rendererTransform.lossyScale;
                // Dividing by each axis of the lossy scale keeps the margin near the same world
                // width in local units. The .0001 floor stops flattened objects from dividing by
                // zero.
                box.Expand(new Vector3(allowance / Mathf.Max(.0001f, Mathf.Abs(scale.x)), allowance / Mathf.Max(.0001f, Mathf.Abs(scale.y)), allowance / Mathf.Max(.0001f, Mathf.Abs(scale.z))) * 2f);
                // Ray normalises dirLocal, so hitDistance is in local units. Dividing by
                // dirLocal's length converts it back to world units before comparing with the
                // segment length.
                if (box.Contains(fromLocal) || (box.IntersectRay(new Ray(fromLocal, dirLocal), out var hitDistance) && hitDistance >= 0f && hitDistance / dirLocal.magnitude < length - .1f)) return true;
            }

            return false;
        }

        /// <summary>
        /// Eases opacity toward minimum while blocked and back to 1 when clear. For example, fading
        /// from 1 to .25 over .18 s: after .09 s unit is .5, smoothstep gives .5, and opacity is
        /// .625.
        /// </summary>
        public void Fade(bool blocked, float minimum, float duration, float dt)
        {
            // A solid, unswapped target that stays clear needs no work.
            if (!blocked && !swapped && opacity >= .999f && transitionGoal >= .999f) return;
            if (HasParentOwner) return;
            var target = blocked ? minimum : 1f;
            if (!Mathf.Approximately(target, transitionGoal)) { transitionStart = opacity; transitionGoal = target; transitionElapsed = 0; }
            transitionElapsed += Mathf.Max(0, dt);
            // A zero or negative duration jumps straight to the goal.
            var unit = duration <= 0 ? 1 : Mathf.Clamp01(transitionElapsed / duration);
            // Smoothstep easing; velocity is zero at both ends.
            var eased = Mathf.Lerp(transitionStart, transitionGoal, unit * unit * (3 - 2 * unit));
            if (Mathf.Approximately(eased, opacity)) return;
            opacity = eased;
            // Near-solid counts as solid: originals come back and timers reset instead of drawing
            // copies at almost full alpha.
            if (opacity >= .999f) { Restore(); return; }
            Prepare();
            foreach (var entry in entries)
            {
                if (!entry.renderer) continue;
                if (!swapped) entry.renderer.sharedMaterials = entry.faded;
                for (var i = 0; i < entry.faded.Length; i++)
                {
                    var item = entry.faded[i];
                    // Alpha is scaled from the original each time, so repeated calls never
                    // compound. An original alpha of .8 at opacity .5 gives .4.
                    var colour = entry.original[i].GetColor("_BaseColor");
                    colour.a *= opacity;
                    item.SetColor("_BaseColor", colour);
                }
            }

            swapped = true;
        }

        /// <summary>
        /// Puts the original materials back and resets every transition value to solid. The faded
        /// copies are kept for reuse.
        /// </summary>
        public void Restore()
        {
            foreach (var entry in entries)
            {
                // The mesh may have been destroyed/rebuilt outside play mode.
                if (!entry.renderer) continue;
                entry.renderer.sharedMaterials = entry.original;
            }

            swapped = false;
            opacity = 1f;
            transitionStart = transitionGoal = 1f;
            transitionElapsed = 0f;
        }

        private void OnDisable()
        {
            Active.Remove(this);
            Restore();
            // Destroy only works in play mode, so edit mode uses DestroyImmediate. Clearing
            // entries makes Prepare build new copies after re-enabling.
            foreach (var entry in entries) foreach (var material in entry.faded) if (material) { if (Application.isPlaying) Destroy(material); else DestroyImmediate(material); }
            entries.Clear();
        }

        /// <summary>
        /// Pairs a renderer with its shared materials and their faded copies, index for index.
        /// </summary>
        private class Entry { public Renderer renderer; public Material[] original; public Material[] faded; }
    }
}
