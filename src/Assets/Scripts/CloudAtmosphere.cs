/*
 * Holds four independent scene components that share no state. The pond one tracks the farmer and
 * the chickens, writes a 16-slot ripple ring when they move in the water, and sends it to the
 * water material each frame. The cloud one pushes settings to a cloud material and can bake a
 * tiling shadow cookie that drifts across the sun light. The ground-shade one drives global shader
 * vectors from its own clock. The scatter one places cloud objects around two islands from a seed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

namespace Meltatix
{
    /// Pond surface that ripples where the farmer or the chickens move through
    /// the water. Ripples are handed to the water shader as a small ring buffer.
    [RequireComponent(typeof(MeshRenderer))]
    public class PondWaterInteraction : MonoBehaviour
    {
        /// <summary>
        /// Seconds between ripple checks; movement between checks is not tracked.
        /// </summary>
        [Min(.05f)] public float rippleInterval = .18f;
        /// <summary>
        /// Largest vertical distance from the water level at which an actor still counts as
        /// touching the water.
        /// </summary>
        [Min(.1f)] public float contactHeight = 1.2f;
        public Transform ground;
        /// <summary>
        /// Each entry packs world x, world z, the Time.time when the ripple was made, and a
        /// strength clamped to 0..1.
        /// </summary>
        readonly Vector4[] ripples = new Vector4[16];
        readonly List<Transform> actors = new List<Transform>();
        /// <summary>
        /// Last sampled position per actor. A move must exceed a squared distance of .001, about 3
        /// cm, to make a new ripple.
        /// </summary>
        readonly Dictionary<Transform, Vector3> previous = new Dictionary<Transform, Vector3>();
        MeshRenderer surface; MaterialPropertyBlock block; MeshCollider[] groundColliders;
        float scanTime, emitTime; int cursor;

        void OnEnable()
        {
            surface = GetComponent<MeshRenderer>(); block = new MaterialPropertyBlock();
            // Colliders are gathered once here, so ground meshes added later are ignored until the
            // component is re-enabled.
            groundColliders = ground ? ground.GetComponentsInChildren<MeshCollider>() : new MeshCollider[0];
            // A scan time of zero makes the first Update look for actors at once.
            scanTime = 0;
        }

        public void AddRipple(Vector3 position, float strength = 1f)
        {
            ripples[cursor] = new Vector4(position.x, position.z, Time.time, Mathf.Clamp01(strength));
            // The cursor wraps, so the seventeenth ripple overwrites the oldest slot 0 and only
            // the newest 16 are ever kept.
            cursor = (cursor + 1) % ripples.Length;
        }

        /// A point is wet only when horizontally inside the water, near its level,
        /// and the ground found below it lies under the water line. A raised bridge
        /// therefore keeps whoever crosses it dry.
        bool InWater(Vector3 p)
        {
            var bounds = surface.bounds; float level = transform.position.y;
            if (p.x < bounds.min.x || p.x > bounds.max.x || p.z < bounds.min.z ||
                p.z > bounds.max.z || Mathf.Abs(p.y - level) > contactHeight) return false;
            // The ray starts 3 above the water level and runs 10 down, so only ground from 3 above
            // to 7 below the surface is found.
            var ray = new Ray(new Vector3(p.x, level + 3, p.z), Vector3.down);
            float top = float.NegativeInfinity;
            foreach (var col in groundColliders)
                if (col && col.Raycast(ray, out var hit, 10)) top = Mathf.Max(top, hit.point.y);
            // With no hit, top stays negative infinity and the point is dry. Otherwise the highest
            // ground hit must sit at least .025 below the water line.
            return top > float.NegativeInfinity && top < level - .025f;
        }

        void Update()
        {
            // Look for the farmer and the chickens only every two seconds.
            if (Time.time >= scanTime)
            {
                scanTime = Time.time + 2f;
                actors.Clear();
                foreach (var m in Object.FindObjectsByType<FarmerMovement>(FindObjectsSortMode.None)) actors.Add(m.transform);
                foreach (var c in Object.FindObjectsByType<ChickenAnimation>(FindObjectsSortMode.None)) actors.Add(c.transform);
                // The keys are copied first because entries can't be removed from the dictionary
                // while it is being enumerated.
                foreach (var gone in new List<Transform>(previous.Keys)) if (!actors.Contains(gone)) previous.Remove(gone);
            }
            if (Time.time >= emitTime)
            {
                emitTime = Time.time + rippleInterval;
                foreach (var actor in actors)
                {
                    // Actors destroyed since the last scan stay in the list until the next scan,
                    // so missing or inactive ones are skipped here.
                    if (!actor || !actor.gameObject.activeInHierarchy) continue;
                    var p = actor.position;
                    // An actor makes a ripple when it is new or has moved and is wet. Standing
                    // still in the water makes none after the first.
                    if ((!previous.TryGetValue(actor, out var before) || (p - before).sqrMagnitude > .001f) && InWater(p))
                        AddRipple(p, .8f);
                    // The position is stored even when dry, so stepping into the water from a
                    // bridge is measured from the last sample.
                    previous[actor] = p;
                }
            }
            // Reading the block first keeps any other per-renderer properties while the ripple
            // array and clock are replaced.
            surface.GetPropertyBlock(block);
            // The shader gets the current time as well, so it can age each ripple against the time
            // stored in its z component.
            block.SetVectorArray("_PondRipples", ripples); block.SetFloat("_PondClock", Time.time);
            surface.SetPropertyBlock(block);
        }

        /// <summary>
        /// Clearing the block drops the ripple overrides, so the material shows its own values
        /// again.
        /// </summary>
        void OnDisable() { if (surface) surface.SetPropertyBlock(null); }
    }

    /// <summary>
    /// Runs in edit mode too, so inspector changes reach the cloud material and the light cookie
    /// without entering play mode.
    /// </summary>
    [ExecuteAlways]
    public sealed class CloudAtmosphere : MonoBehaviour
    {
        [Header("Soft volumetric clouds")]
        public Material cloudMaterial;
        [Tooltip("24 = balanced. 40 = original quality. Lower values reduce cloud GPU work."), Range(12, 40)]
        public int cloudSteps = 24;
        [Range(0, 8)] public float density = 3f;
        [Range(0, .15f)] public float cloudEvolution = .025f;
        public Color sunlit = new Color(1f, .98f, .93f), underside = new Color(.58f, .7f, .8f);
        /// <summary>
        /// When false, only the cloud material is updated; no cookie is baked and the sun is never
        /// touched.
        /// </summary>
        [HideInInspector] public bool projectShadows;

        [Range(0, .85f)] public float shadowStrength = .35f;
        [Range(.1f, .9f)] public float coverage = .48f;
        [Range(.05f, .4f)] public float softness = .18f;
        [Range(10, 150)] public float shadowScale = 48f;
        public Vector2 direction = new Vector2(1, .4f);
        [Range(0, 3)] public float speed = .5f;
        public int seed = 47;
        [Header("Independent drifting cloud shadows")] public Light sun;

        Texture2D cookie;
        /// <summary>
        /// The sun's own cookie, size and offset are kept so OnDisable can put them back.
        /// </summary>
        Texture previousCookie;
        Vector2 oldSize, oldOffset;
        UniversalAdditionalLightData data;
        /// <summary>
        /// Rebuilding bakes 65,536 pixels, so it happens only after enabling or an inspector
        /// change, not every frame.
        /// </summary>
        bool dirty = true;
        Vector2 offset;

        void OnEnable()
        {
            dirty = true;
            // Without a sun nothing is saved, and Update later skips the shadow path while no sun
            // is set.
            if (!sun) return;
            previousCookie = sun.cookie;
            data = sun.GetUniversalAdditionalLightData();
            oldSize = data.lightCookieSize; oldOffset = data.lightCookieOffset;
            // Running Update at once applies the cookie in the same frame the component is
            // enabled.
            Update();
        }

        void OnValidate() => dirty = true;

        void Update()
        {
            if (!projectShadows)
            {
                if (dirty) { dirty = false; Build(); }
                return;
            }

            if (!sun) return;
            // Fetched here as well, for when the sun is assigned after OnEnable has run.
            if (!data) data = sun.GetUniversalAdditionalLightData();
            if (dirty) { dirty = false; Build(); }
            if (cookie) sun.cookie = cookie;
            data.lightCookieSize = Vector2.one * shadowScale;
            if (Application.isPlaying)
                offset += (direction.normalized + new Vector2(
                    Mathf.Sin(Time.time * .07f), Mathf.Cos(Time.time * .09f)) * .17f) * speed * Time.deltaTime;
            data.lightCookieOffset = offset;
        }

        void Build()
        {
            if (cloudMaterial)
            {
                cloudMaterial.SetFloat("_Steps", cloudSteps); cloudMaterial.SetFloat("_Density", density);
                cloudMaterial.SetFloat("_Flow", cloudEvolution); cloudMaterial.SetColor("_Bright", sunlit);
                cloudMaterial.SetColor("_Shade", underside);
            }
            // The material settings above are applied either way; only the cookie depends on
            // projectShadows.
            if (!projectShadows) return;
            if (!cookie)
            {
                // The texture is linear with no mipmaps, repeats so the drifting offset tiles, and
                // is hidden and never saved with the scene.
                cookie = new Texture2D(256, 256, TextureFormat.RGBA32, false, true)
                { name = "Animated cloud shadow cookie", wrapMode = TextureWrapMode.Repeat,
                  filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            }

            var pixels = new Color[256 * 256];
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                {
                    // x and y map onto 0..2π, and every term uses whole-number frequencies, so the
                    // pattern matches at the texture edges and tiles without seams. The seed only
                    // shifts the phases.
                    float a = x / 256f * Mathf.PI * 2, b = y / 256f * Mathf.PI * 2, z = seed * .137f;
                    // The summed amplitudes come to .49, so cloud stays within .01 to .99 around
                    // the .5 centre.
                    float cloud = .5f + .19f * Mathf.Sin(a + Mathf.Sin(b) + z) +
                                  .16f * Mathf.Cos(b * 2 - a + z) + .09f * Mathf.Sin(3 * a + 2 * b + z * 2) +
                                  .05f * Mathf.Cos(5 * b - a * 4);
                    // A true binary mask creates razor-hard contours as soon as the
                    // cookie is minified near the horizon. Keep a narrow, repeatable
                    // transition instead of changing the user's selected blur.
                    float covered = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(1 - coverage - softness,
                                                                               1 - coverage + softness, cloud));
                    // With coverage .48 and softness .18 the ramp runs from .34 to .70. A cloud
                    // value of .52 gives 0.5, smoothed stays 0.5, so light is 1 - .35 × .5 = .825.
                    float light = 1 - shadowStrength * covered;
                    pixels[y * 256 + x] = new Color(light, light, light, 1);
                }
            // The pixels are uploaded without rebuilding mipmaps, and the texture stays readable
            // for the next rebuild.
            cookie.SetPixels(pixels); cookie.Apply(false, false);
        }

        void OnDisable()
        {
            // The saved values are restored only while the sun still holds this cookie, so a
            // cookie set elsewhere stays in place.
            if (sun && sun.cookie == cookie)
            {
                sun.cookie = previousCookie;
                if (data) { data.lightCookieSize = oldSize; data.lightCookieOffset = oldOffset; }
            }
            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
            if (cookie) { if (Application.isPlaying) Destroy(cookie); else DestroyImmediate(cookie); }
            cookie = null;
        }
    }

    /// Drifting ground-only shade driven through global shader values. It does
    /// not depend on the sun's light cookie and leaves the sky clouds unchanged.
    [ExecuteAlways]
    public class GroundShadowDrift : MonoBehaviour
    {
        [Header("Ground-only moving shade — independent of sky clouds")]
        [Range(0, .8f)] public float darkness = .32f;
        [Range(3, 40)] public float patchSize = 12f;
        [Range(.1f, .9f)] public float coverage = .5f;
        [Range(.02f, .3f)] public float softness = .13f;
        [Range(0, 3)] public float speed = .8f;
        public Vector2 direction = new Vector2(1f, .4f);
        public int seed = 31;
        public bool previewInEditor = true;
        /// <summary>
        /// Real time is used so the shade can also advance in edit mode when preview is on.
        /// </summary>
        double last;
        float clock;

        void OnEnable()
        {
            // Resetting the reference time keeps the time spent disabled from being added in one
            // jump.
            last = Time.realtimeSinceStartupAsDouble;
            Apply();
        }

        void Update()
        {
            double now = Time.realtimeSinceStartupAsDouble;
            if (Application.isPlaying || previewInEditor)
                clock += (float)System.Math.Min(now - last, .1);
            // The reference time moves on even when the clock is frozen, so turning preview back
            // on does not jump.
            last = now;
            Apply();
        }

        public void Apply()
        {
            // Packs darkness, patch size, coverage and softness into x, y, z and w for the ground
            // shader.
            Shader.SetGlobalVector("_GroundShade", new Vector4(darkness, patchSize, coverage, softness));
            Shader.SetGlobalVector("_GroundShadeMotion",
                new Vector4(direction.normalized.x * speed, direction.normalized.y * speed, clock, seed));
        }

        /// Jump to a chosen point in this shadow's cycle by setting the
        /// ground-shade clock; the drift carries on from there.
        public void PreviewTime(float t)
        {
            clock = t;
            Apply();
        }

        /// <summary>
        /// Zeroing the vector sets darkness to 0. The motion vector keeps its last value.
        /// </summary>
        void OnDisable() => Shader.SetGlobalVector("_GroundShade", Vector4.zero);
    }

    /// Seeded cloud placement around the two starter islands. Each cloud sits
    /// beyond its own island's shore, clear of the other island and of earlier
    /// clouds, with its own size, tilt and height.
    [ExecuteAlways]
    public class IslandCloudScatter : MonoBehaviour
    {
        [Header("Change seed for a different arrangement")] public int seed = 83;
        public Renderer firstIsland, secondIsland;
        /// <summary>
        /// Clouds past these counts in each array are deactivated rather than placed.
        /// </summary>
        [Range(0, 12)] public int firstIslandCount = 8, secondIslandCount = 10;
        public Transform[] firstClouds, secondClouds;
        public Vector2 widthRange = new Vector2(6, 12);
        [FormerlySerializedAs("heightRange")] public Vector2 cloudThicknessRange = new Vector2(2.5f, 5f);

        [Header("Cloud altitude — metres above each island's ground")]
        [Tooltip("0 = ground height. Positive = above ground. Negative = below ground.")]
        [Range(-30, 60)]
        public float firstIslandCloudHeight = -6.5f;
        [Tooltip("0 = ground height. Positive = above ground. Negative = below ground.")]
        [Range(-30, 60)]
        public float secondIslandCloudHeight = -6.5f;
        [Tooltip("Random vertical spread either side of the chosen height. Set to 0 for level clouds.")]
        [Range(0, 20)] public float heightVariation = 3.5f;
        [HideInInspector] public Vector2 belowGroundRange = new Vector2(3, 10);
        [Range(3, 25)] public float shorelineGap = 7f;
        bool dirty = true;

        void OnEnable() => dirty = true;
        void OnValidate() => dirty = true;
        /// <summary>
        /// Arranges once after enabling or an inspector edit, not every frame.
        /// </summary>
        void Update() { if (dirty) { dirty = false; Arrange(); } }

        [ContextMenu("Shuffle clouds")]
        public void Shuffle() { seed += 137; Arrange(); }

        [ContextMenu("Apply arrangement")]
        public void Arrange()
        {
            if (!firstIsland || !secondIsland) return;
            // One generator feeds both islands in turn, so the second layout depends on how many
            // numbers the first one drew. The same seed always gives the same result.
            var random = new System.Random(seed);
            Place(firstClouds, firstIslandCount, firstIsland.bounds, secondIsland.bounds, random, firstIslandCloudHeight);
            Place(secondClouds, secondIslandCount, secondIsland.bounds, firstIsland.bounds, random, secondIslandCloudHeight);
        }

        void Place(Transform[] clouds, int count, Bounds own, Bounds other, System.Random random, float altitude)
        {
            float Rand(float a, float b) => Mathf.Lerp(a, b, (float)random.NextDouble());
            if (clouds == null) return;
            for (int index = 0; index < clouds.Length; index++)
            {
                var cloud = clouds[index]; if (!cloud) continue;
                // The activation state is set before the loop below, so later clouds only test
                // against earlier ones that are still active.
                cloud.gameObject.SetActive(index < count); if (index >= count) continue;
                float width = Rand(Mathf.Max(2, widthRange.x), Mathf.Max(2, widthRange.y));
                // Widths are at least 2 and thicknesses at least 1, whatever the ranges hold.
                float thickness = Rand(Mathf.Max(1f, cloudThicknessRange.x), Mathf.Max(1f, cloudThicknessRange.y));

                var position = own.center; bool accepted = false;
                for (int attempt = 0; attempt < 80; attempt++)
                {
                    // Clouds are spaced evenly around the island by index, jittered by up to .35
                    // of a slot. Each retry turns a further .39 radians.
                    float angle = ((index + Rand(-.35f, .35f)) / Mathf.Max(1, count)) * Mathf.PI * 2 + attempt * .39f;
                    float dx = Mathf.Cos(angle), dz = Mathf.Sin(angle);
                    // The first term is the distance from the centre to the edge of the island's
                    // bounds along this direction. With extents (10, 5), 0° gives 10 and 45° gives
                    // about 7.07. The shore gap, half the width and up to 7 more are then added.
                    float radialDistance =
                        1f / Mathf.Max(Mathf.Abs(dx) / own.extents.x, Mathf.Abs(dz) / own.extents.z) +
                        shorelineGap + width * .55f + Rand(0, 7f);
                    position = new Vector3(own.center.x + dx * radialDistance, own.max.y + altitude -
                                           Rand(-heightVariation, heightVariation), own.center.z + dz * radialDistance);
                    // Being outside the other island's padded box on either axis is enough.
                    bool clearOfOtherIsland = Mathf.Abs(position.x - other.center.x) > other.extents.x + width * .6f + 3f ||
                                              Mathf.Abs(position.z - other.center.z) > other.extents.z + width * .6f + 3f;
                    bool clearOfOtherCloud = true;
                    // Earlier clouds were already moved in this pass, so their current positions
                    // are checked for horizontal spacing against 0.7 of this cloud's width.
                    for (int prior = 0; prior < index; prior++)
                        if (clouds[prior] && clouds[prior].gameObject.activeSelf &&
                            Vector2.Distance(new Vector2(position.x, position.z),
                            new Vector2(clouds[prior].position.x, clouds[prior].position.z)) < width * .7f)
                            clearOfOtherCloud = false;
                    if (clearOfOtherIsland && clearOfOtherCloud) { accepted = true; break; }
                }
                // After 80 failed tries the cloud is hidden and keeps its old transform.
                cloud.gameObject.SetActive(accepted); if (!accepted) continue;
                cloud.position = position;
                cloud.rotation = Quaternion.Euler(Rand(-8, 8), Rand(0, 360), Rand(-5, 5));
                // The depth is 45% to 85% of the width, so clouds come out longer than deep.
                cloud.localScale = new Vector3(width, thickness, width * Rand(.45f, .85f));
            }
        }
    }
}
