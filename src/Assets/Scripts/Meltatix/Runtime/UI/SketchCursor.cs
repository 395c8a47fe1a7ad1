/*
 * Rasterises a fixed cursor shape into a 32×32 RGBA texture on the CPU. Create takes 4×4 samples
 * per pixel and tests each against a seven-point outline polygon and a four-point inner polygon,
 * using Inside for the point-in-polygon test. The distance to the nearest outline edge picks a
 * dark rim, a green inner patch or a cream body, and averaging the samples gives anti-aliased
 * colour and partial alpha.
 */
using UnityEngine;

namespace Meltatix
{
    /// <summary>Draws the hand-sketched cursor as a 32×32 RGBA texture.</summary>
    public static class SketchCursor
    {
        /// <summary>
        /// Equals the outline's first vertex (3, 2), the cursor tip, in the same top-down pixel
        /// coordinates the outline uses.
        /// </summary>
        public static readonly Vector2 Hotspot = new Vector2(3f, 2f);

        public static Texture2D Create()
        {
            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                name = "Meltatix cream-and-sage cursor",
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            var outline = new Vector2[]
            {
                new Vector2(3f, 2f), new Vector2(4f, 25f), new Vector2(10f, 20f),
                new Vector2(16f, 30f), new Vector2(22f, 27f), new Vector2(16f, 17f),
                new Vector2(27f, 16f)
            };
            var fill = new Vector2[]
            {
                new Vector2(7f, 9f), new Vector2(8f, 19f), new Vector2(12f, 15f),
                new Vector2(20f, 14f)
            };

            var pixels = new Color[32 * 32];
            const int supersample = 4;
            for (int py = 0; py < 32; py++)
            for (int px = 0; px < 32; px++)
            {
                Color covered = Color.clear;
                int count = 0;
                for (int sy = 0; sy < supersample; sy++)
                for (int sx = 0; sx < supersample; sx++)
                {
                    Vector2 p = new Vector2(
                        px + (sx + 0.5f) / supersample,
                        py + (sy + 0.5f) / supersample);
                    // Samples outside the outline add nothing, so count ends as the number of
                    // covered samples out of 16.
                    if (!Inside(p, outline)) continue;
                    float edge = float.MaxValue;
                    for (int i = 0; i < outline.Length; i++)
                    {
                        Vector2 a = outline[i];
                        Vector2 b = outline[(i + 1) % outline.Length];
                        Vector2 ab = b - a;
                        // Projects p onto segment a→b with t clamped to 0..1, so the closest point
                        // stays on the segment. The minimum over all seven edges, including the
                        // closing edge from the last vertex back to the first, is p's distance to
                        // the outline.
                        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab)
                                                / ab.sqrMagnitude);
                        edge = Mathf.Min(edge,
                            Vector2.Distance(p, a + ab * t));
                    }
                    // A covered sample within 1.15 pixels of any edge takes the rim colour, which
                    // gives the shape a dark border about that wide inside the outline.
                    covered += edge < 1.15f
                        ? new Color(0.22f, 0.28f, 0.18f, 1f)
                        : Inside(p, fill)
                            ? new Color(0.55f, 0.66f, 0.40f, 1f)
                            : new Color(1f, 0.96f, 0.82f, 1f);
                    count++;
                }
                if (count > 0)
                {
                    covered /= count;
                    // Colour is the mean over covered samples only, but alpha is coverage over all
                    // 16 samples: 12 covered samples give alpha 0.75. A pixel with no covered
                    // sample keeps Color.clear.
                    covered.a = count / (float)(supersample * supersample);
                }
                // Unity texture rows start at the bottom; the tip points
                // toward screen top-left.
                pixels[(31 - py) * 32 + px] = covered;
            }
            texture.SetPixels(pixels);
            texture.Apply(false, false);
            return texture;
        }

        static bool Inside(Vector2 p, Vector2[] vertices)
        {
            bool inside = false;
            for (int i = 0, j = vertices.Length - 1; i < vertices.Length;
                 j = i++)
            {
                Vector2 a = vertices[i], b = vertices[j];
                // Skips edges that do not cross the horizontal line through p. Horizontal edges
                // are skipped too, so the division below never has b.y equal to a.y.
                if ((a.y > p.y) == (b.y > p.y)) continue;
                float x = (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x;
                // Counts edge crossings to the right of p and flips the flag on each one, so an
                // odd count means inside (even-odd rule).
                if (p.x < x) inside = !inside;
            }
            return inside;
        }
    }
}
