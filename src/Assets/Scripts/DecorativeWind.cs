/*
 * Spawns a pool of LineRenderer streaks and small mesh leaves under this object on enable,
 * provided a material and at least one anchor are set, and destroys them on disable. Each pooled
 * entry cycles through lives: Respawn picks an origin near an anchor and a duration, and Tick
 * advances its age by frame time times its own speed setting. When the age reaches the duration,
 * Tick respawns the entry. Streaks redraw 64 points from the Stroke profile every frame, while
 * leaves follow the looping Point path.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Meltatix
{
    /// <summary>
    /// Purely decorative procedural wind strokes and drifting leaves. Runtime children are not saved.
    /// </summary>
    public sealed class DecorativeWind : MonoBehaviour
    {
        [Range(1, 16)] public int streakCount = 6;
        [Range(0, 100)] public int leafCount = 40;
        public Vector3 direction = new Vector3(1f, 0f, 0.35f);
        [Header("Drawn wind strokes — independent from leaves")]
        [InspectorName("Wind Stroke Speed")]
        [Tooltip("Only affects the decorative white strokes, not drifting leaves.")][Range(0f, 3f)] public float speed = 1f;
        [Range(0.3f, 2f)] public float strokeScale = 1f;
        [Range(0f, 1f)] public float curlAmount = 0.8f;
        [Range(0f, 1f)] public float handDrawnWobble = 0.25f;
        [Range(0.01f, 0.15f)] public float streakWidth = 0.045f;
        [Range(0f, 1f)] public float streakOpacity = 0.42f;
        public float spread = 6f;
        public float travel = 15f;
        public Color streakColor = new Color(0.95f, 1f, 0.91f, 1f);
        [Header("Leaves — separate speed and motion")]
        [Range(0f, 3f)] public float leafSpeed = 1f;
        public Color[] leafColors = { new Color(0.52f, 0.68f, 0.22f), new Color(0.82f, 0.67f, 0.25f), new Color(0.73f, 0.38f, 0.16f) };
        public Material material;
        public Vector3[] anchors;

        /// <summary>
        /// Holds one streak or one leaf. Exactly one of line or leaf is set, and every method uses
        /// g.line to tell the two kinds apart. shape, stretch, tilt, flip and points are only used
        /// for streaks.
        /// </summary>
        sealed class Gust
        { public LineRenderer line; public Transform leaf; public Vector3 origin; public float age, duration, phase, size, stretch, tilt, flip; public int shape; public Vector3[] points; }
        Gust[] gusts; Mesh[] leafMeshes; System.Random random, leafRandom;
        float Rand(float a, float b) => Mathf.Lerp(a, b, (float)random.NextDouble());

        void OnEnable()
        {
            if (!material || anchors == null || anchors.Length == 0) return;
            // Removes children left by an earlier enable, matched by name. They are deactivated
            // first because Destroy only takes effect at the end of the frame.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform c = transform.GetChild(i);
                if (c.name == "Wind ribbon" || c.name == "Drifting leaf") { c.gameObject.SetActive(false); Destroy(c.gameObject); }
            }
            random = new System.Random(System.Guid.NewGuid().GetHashCode());
            leafRandom = new System.Random(System.Guid.NewGuid().GetHashCode());
            Color[] palette = leafColors != null && leafColors.Length > 0 ? leafColors : new[] { Color.green };
            leafMeshes = new Mesh[palette.Length];
            for (int i = 0; i < palette.Length; i++) leafMeshes[i] = MakeLeaf(palette[i], i);
            gusts = new Gust[streakCount + leafCount];
            for (int i = 0; i < gusts.Length; i++)
            {
                Gust g = new Gust(); gusts[i] = g;
                GameObject host = new GameObject(i < streakCount ? "Wind ribbon" : "Drifting leaf");
                host.hideFlags = HideFlags.DontSave;
                host.transform.SetParent(transform, false);
                if (i < streakCount)
                {
                    g.line = host.AddComponent<LineRenderer>();
                    g.line.sharedMaterial = material; g.line.positionCount = 64; g.line.useWorldSpace = true; g.points = new Vector3[64];
                    // Width tapers to zero at both ends and peaks a quarter of the way along.
                    // widthMultiplier in Tick scales this whole curve.
                    g.line.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(.25f, 1f), new Keyframe(.7f, .7f), new Keyframe(1f, 0f));
                    g.line.numCapVertices = 3; g.line.shadowCastingMode = ShadowCastingMode.Off; g.line.receiveShadows = false;
                }
                else
                {
                    g.leaf = host.transform; host.AddComponent<MeshFilter>().sharedMesh = leafMeshes[random.Next(leafMeshes.Length)];
                    MeshRenderer mr = host.AddComponent<MeshRenderer>(); mr.sharedMaterial = material; mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
                }
                // Starting each entry at a random age spreads the respawns out instead of having
                // them all begin together.
                Respawn(g); g.age = Rand(0f, g.duration);
            }
            Tick(0f);
        }

        void Respawn(Gust g)
        {
            // Streaks and leaves use independent random choices, spawn rates and visual parameters.
            System.Random rng = g.line ? random : leafRandom;
            float R(float a, float b) => Mathf.Lerp(a, b, (float)rng.NextDouble());
            // Origins fall in a box around a random anchor: ±spread horizontally and 0.9 to 3.4
            // above it.
            g.origin = anchors[rng.Next(anchors.Length)] + new Vector3(R(-spread, spread), R(.9f, 3.4f), R(-spread, spread));
            // Leaves keep these 11–18 durations. Streaks overwrite theirs two lines down with
            // 4.5–7.5, so streak lives are shorter.
            g.duration = R(11f, 18f); g.age = 0f; g.phase = R(0f, 6.28f); g.size = R(.16f, .3f);
            if (g.line) { g.shape = rng.Next(5); g.stretch = R(.75f, 1.35f); g.tilt = R(.3f, 1.2f); g.flip = rng.Next(2) == 0 ? -1f : 1f; }
            if (g.line) g.duration = R(4.5f, 7.5f); // Edit this single range only to tune drawn strokes.
        }

        /// <summary>
        /// Returns a point on a streak's 2D profile for t from 0 to 1, with x along the wind and y
        /// across it. Shapes 0 and 1 are sine waves of one and one-and-a-half periods; the factor
        /// sin(tπ) pins both ends to zero. Shapes 2 to 4 dip slightly for the first half and then
        /// curl into a loop.
        /// </summary>
        Vector2 Stroke(Gust g, float t)
        {
            float x, y;
            if (g.shape < 2) { x = Mathf.Lerp(-3f, 3f, t); y = Mathf.Sin(t * Mathf.PI * (g.shape == 0 ? 2 : 3) + g.phase) * (.35f + .5f * curlAmount) * Mathf.Sin(t * Mathf.PI); }
            else
            {
                if (t < .5f) { float p = t * 2f; x = Mathf.Lerp(-3f, 0f, p); y = -.28f * Mathf.Pow(Mathf.Sin(p * Mathf.PI), 2); }
                else
                {
                    // The second half traces a circle of radius 1 centred at (0, 1), starting from
                    // its bottom. At t = 0.5, p = 0 and a = -π/2 give (0, 0), which joins the end
                    // of the first half without a gap. turns is 0.65, 0.88 or 1.16 of a circle
                    // depending on shape, and it sways by ±0.09 with age. Shape 4 shrinks the
                    // radius to 0.25, which makes a spiral.
                    float p = (t - .5f) * 2f, turns = (g.shape == 2 ? .65f : g.shape == 3 ? .88f : 1.16f) + .09f * Mathf.Sin(g.age * 1.6f + g.phase),
                          a = -Mathf.PI * .5f + p * Mathf.PI * 2f * turns, radius = g.shape == 4 ? 1f - .75f * p * p : 1f;
                    x = Mathf.Cos(a) * radius; y = 1f + Mathf.Sin(a) * radius;
                }
                y *= Mathf.Lerp(.35f, 1.1f, curlAmount);
            }
            y *= 1f + .12f * Mathf.Sin(g.age * 1.8f + g.phase + t * 3f);
            y += handDrawnWobble * .065f * Mathf.Sin(t * 25f + g.phase - g.age * 2f) * Mathf.Sin(t * Mathf.PI);
            return new Vector2(x * g.stretch, y * g.flip) * strokeScale;
        }

        /// <summary>
        /// Gives the leaf path over life fraction u. The leaf moves from -travel/2 to +travel/2
        /// along the wind, and the sine and cosine terms add one sideways and vertical loop per
        /// life.
        /// </summary>
        Vector3 Point(Gust g, float u, Vector3 forward, Vector3 side)
        {
            float a = u * Mathf.PI * 2f;
            return g.origin + forward * ((u - .5f) * travel + 1.7f * Mathf.Sin(a))
             + side * (1.2f * Mathf.Sin(a + g.phase))
             + Vector3.up * (0.75f * Mathf.Cos(a) + 0.25f * Mathf.Sin(a * 2f + g.phase));
        }

        void Update() => Tick(Time.deltaTime);

        public void Tick(float delta)
        {
            if (gusts == null) return;
            // The wind is flattened onto the ground plane. A zero or purely vertical direction
            // flattens to a zero vector, so the code falls back to +X.
            Vector3 forward = new Vector3(direction.x, 0f, direction.z).normalized; if (forward.sqrMagnitude < .1f) forward = Vector3.right;
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            foreach (Gust g in gusts)
            {
                g.age += delta * Mathf.Max(0f, g.line ? speed : leafSpeed);
                if (g.age >= g.duration) Respawn(g);
                // fade rises from 0 to 1 over the first 1/7 of a life and falls back over the last
                // 1/7. For example, u = 0.07 gives SmoothStep(0.49) ≈ 0.49.
                float u = g.age / g.duration, fade = Mathf.SmoothStep(0f, 1f, Mathf.Min(u, 1f - u) * 7f);
                if (g.line)
                {
                    Vector3 n = side * Mathf.Cos(g.tilt) + Vector3.up * Mathf.Sin(g.tilt);
                    Vector3 center = g.origin + forward * (u - .5f) * travel + Vector3.up * (.2f * Mathf.Sin(u * 6.28f + g.phase));
                    // head and tail bound the visible window of the profile. The head sweeps ahead
                    // first and the tail starts following at u = 0.28, so the stroke grows,
                    // travels and then retracts into its end. At u = 0.5, head ≈ 0.83 and tail ≈
                    // 0.22.
                    float head = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(u / .68f)), tail = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((u - .28f) / .72f));
                    for (int i = 0; i < g.points.Length; i++)
                    {
                        float t = Mathf.Lerp(tail, head, (float)i / (g.points.Length - 1));
                        Vector2 s = Stroke(g, t);
                        g.points[i] = center + forward * s.x + n * s.y;
                    }
                    g.line.SetPositions(g.points);
                    g.line.widthMultiplier = streakWidth * g.stretch * Mathf.SmoothStep(0f, 1f, Mathf.Min(u, 1f - u) * 8f);
                    Color c = streakColor; c.a = streakOpacity * fade; g.line.startColor = g.line.endColor = c;
                }
                else
                {
                    g.leaf.position = Point(g, u, forward, side) + Vector3.up * (.16f * Mathf.Sin(g.age * 3f + g.phase));
                    g.leaf.rotation = Quaternion.Euler(g.age * 75f + g.phase * 50f, g.age * 32f, g.age * 110f);
                    // Scaling by fade shrinks leaves to nothing at birth and death, which hides
                    // the jump on respawn.
                    g.leaf.localScale = Vector3.one * g.size * fade;
                }
            }
        }

        /// <summary>
        /// Builds a low tent-shaped leaf from six rim vertices in the y = 0 plane fanned to a
        /// centre apex raised 0.12. Colours are per vertex and converted to linear space, with the
        /// apex 18% whiter.
        /// </summary>
        Mesh MakeLeaf(Color tint, int variant)
        {
            Mesh m = new Mesh { name = "Decorative leaf palette " + variant };
            m.vertices = new[] { new Vector3(0f, 0f, -.65f), new Vector3(-.38f, 0f, -.05f), new Vector3(-.27f, 0f, .36f),
                new Vector3(0f, 0f, .7f), new Vector3(.27f, 0f, .36f), new Vector3(.38f, 0f, -.05f), new Vector3(0f, .12f, 0f) };
            m.triangles = new[] { 0, 1, 6, 1, 2, 6, 2, 3, 6, 3, 4, 6, 4, 5, 6, 5, 0, 6 };
            var colors = new Color[7]; for (int i = 0; i < 7; i++) colors[i] = tint.linear; colors[6] = Color.Lerp(tint, Color.white, .18f).linear;
            m.colors = colors; m.RecalculateBounds(); return m;
        }

        void OnDisable()
        {
            // Destroys the objects and meshes this component created, so a later enable starts
            // from scratch.
            if (gusts != null) foreach (Gust g in gusts) { if (g.line) Destroy(g.line.gameObject); else if (g.leaf) Destroy(g.leaf.gameObject); }
            gusts = null;
            if (leafMeshes != null) foreach (Mesh m in leafMeshes) if (m) Destroy(m);
            leafMeshes = null;
        }
        void OnDrawGizmosSelected()
        {
            if (anchors == null) return;
            Gizmos.color = new Color(.7f, 1f, .8f, .35f);
            foreach (Vector3 a in anchors) Gizmos.DrawWireSphere(a + Vector3.up * 2f, spread);
        }
    }
}
