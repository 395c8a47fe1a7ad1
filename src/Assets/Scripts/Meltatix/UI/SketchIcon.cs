/*
 * Draws one of a fixed set of hand-sketched icons, chosen by a string, as vector paths on a
 * fixed-size UI element. The constructor sets the size and hooks Draw into content generation, and
 * Draw maps a 0–100 design grid onto the element's content rect and picks a branch by kind.
 * Strokes and dots scale with the smaller axis, so a non-square icon keeps even line weights. An
 * unrecognised kind draws nothing.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Meltatix
{
    /// <summary>Vector-drawn sketch icon.</summary>
    public sealed class SketchIcon : VisualElement
    {
        private readonly string kind;
        private static readonly Color Ink = new Color(.99f, .96f, .84f);
        private static readonly Color Shadow = new Color(.22f, .27f, .14f, .8f);
        public SketchIcon(string kind, float width = 56f, float height = 56f)
        {
            // Zero flex shrink keeps the set width and height in a crowded row, and ignoring
            // picking lets pointer events pass through to whatever lies beneath.
            this.kind = kind; style.width = width; style.height = height; style.flexShrink = 0; pickingMode = PickingMode.Ignore; generateVisualContent += Draw;
        }
        private void Draw(MeshGenerationContext ctx)
        {
            // Z maps design coordinates to pixels; for a 56×56 icon sx is 0.56, so point (50,50)
            // lands at (28,28).
            var p = ctx.painter2D; float sx = contentRect.width / 100f, sy = contentRect.height / 100f; Vector2 Z(float x, float y) => new Vector2(x * sx, y * sy);
            // a holds flattened x,y pairs, so its length must be even; width is in design units,
            // and fill paints the closed shape instead of stroking it.
            void Line(float[] a, Color color, float width = 4f, bool closed = false, bool fill = false)
            {
                p.BeginPath(); p.MoveTo(Z(a[0], a[1])); for (int i = 2; i < a.Length; i += 2) p.LineTo(Z(a[i], a[i + 1])); if (closed) p.ClosePath(); p.strokeColor = color; p.lineWidth = width * Mathf.Min(sx, sy); p.lineCap = LineCap.Round; p.lineJoin = LineJoin.Round; if (fill) { p.fillColor = color; p.Fill(); } else p.Stroke();
            }
            // The shadow stroke goes first and wider, so the ink stroke on top leaves a dark rim;
            // at 56 px the widths are 5.04 and about 2.0 pixels.
            void Sketch(float[] a) { Line(a, Shadow, 9f); Line(a, Ink, 3.6f); }
            void Dot(float x, float y, float r, Color fill) { p.BeginPath(); p.Arc(Z(x, y), r * Mathf.Min(sx, sy), 0, 360); p.ClosePath(); p.fillColor = fill; p.Fill(); p.strokeColor = Shadow; p.lineWidth = 3f * Mathf.Min(sx, sy); p.Stroke(); }
            if (kind == "coin") { Dot(50, 50, 37, new Color(.89f, .66f, .22f)); Dot(50, 50, 29, new Color(.97f, .78f, .32f)); Sketch(new[]{45f,31f,50,29,54,65,48,70}); Sketch(new[]{17f,16f,12,12}); Sketch(new[]{7f,60f,2,64}); return; }
            if (kind == "strength") { Sketch(new[]{18f,77f,21,60,29,44,36,21,46,16,57,22,55,30,43,30,42,44,39,59,51,49,66,47,78,56,82,76,64,84,39,84,18,77}); Sketch(new[]{50f,68f,55,62,65,61}); Sketch(new[]{78f,22f,84,14}); Sketch(new[]{87f,37f,95,35}); return; }
            if (kind == "book") { Line(new[]{7f,20f,20,15,36,16,49,23,61,16,79,13,92,17,94,76,77,73,61,77,50,84,37,78,23,76,8,79}, Shadow, 1f, true, true); Line(new[]{10f,20f,25,17,39,20,49,26,60,20,77,16,90,18,90,71,76,70,62,74,50,80,38,74,25,72,12,75}, Ink, 1f, true, true); Line(new[]{49f,27,50,76}, Shadow, 2.5f); foreach (float y in new[]{30f,39,48,57,66}) Line(new[]{20f,y,30,y-1,40,y+2}, Shadow, 2.5f); Line(new[]{62f,51,64,61,72,65,81,60,83,49,78,44,81,37,77,32,72,34,71,42,68,47,62,46,62,51}, Shadow, 2.6f); Line(new[]{80f,39,87,41,81,44}, new Color(.8f,.52f,.19f), 2f); Line(new[]{70f,66,69,70,75,70}, Shadow, 2f); Dot(77,37,1.2f, Shadow); return; }
            if (kind == "truck") { Sketch(new[]{10f,38,59,37,59,70,11,70,10,38}); Sketch(new[]{60f,45,79,45,91,59,92,71,60,71}); Sketch(new[]{67f,49,76,50,84,59,67,59,67,49}); Sketch(new[]{20f,37,21,21,43,22,43,37}); Sketch(new[]{26f,27,37,31}); Dot(28, 74, 10, Shadow); Dot(28, 74, 5, Ink); Dot(76, 74, 10, Shadow); Dot(76, 74, 5, Ink); return; }
            if (kind == "mouse") { Sketch(new[]{38f,13,27,16,20,27,18,44,19,69,25,82,37,87,50,84,59,73,62,48,60,28,51,17,38,13}); Sketch(new[]{39f,16,39,43,19,43}); Sketch(new[]{40f,43,60,43}); Sketch(new[]{73f,26,86,36,91,51,89,64,79,76}); Sketch(new[]{79f,66,77,78,89,77}); return; }
            // Food and water share the bag outline; water returns early, while food falls through
            // to the end of Draw after drawing its dots.
            if (kind == "food" || kind == "water") { Line(new[]{16f,12,80,10,89,20,88,67,76,78,53,79,37,94,35,79,18,77,9,65,9,23}, Ink, 1f, true, true); if (kind == "water") { Line(new[]{50f,22,32,49,31,60,39,68,53,70,65,63,67,53,50,22}, new Color(.28f,.62f,.67f), 1f, true, true); Line(new[]{39f,51,38,58,44,63}, Ink, 3f); return; } Line(new[]{24f,48,73,48,67,66,32,66,24,48}, new Color(.4f,.51f,.29f), 1f, true, true); foreach (Vector2 point in new[]{new Vector2(34,43), new Vector2(44,37), new Vector2(54,42), new Vector2(63,44)}) Dot(point.x, point.y, 4, new Color(.9f,.69f,.27f)); }
        }
    }
}
