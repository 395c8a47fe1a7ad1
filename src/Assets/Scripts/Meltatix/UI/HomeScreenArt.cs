/*
 * Paints a static pastoral scene as a full-size, click-through UI Toolkit element, redrawn through
 * the generateVisualContent callback. Draw lays out the sun, clouds, hills, coop, fence, hen,
 * chickens, grass and trees in a fixed 1600×900 design space, and Vec scales every point to the
 * element's current size. The helpers Ellipse, Line, Curve, Stroke and Cloud each set the shared
 * Painter2D's fill or stroke colour and line width before drawing, so no state carries over
 * between calls. Later shapes paint over earlier ones, so the order of calls sets the layering.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Meltatix
{
    public sealed class HomeScreenArt : VisualElement
    {
        public HomeScreenArt()
        {
            // Ignoring picking lets pointer events pass through the art to elements beneath it.
            pickingMode = PickingMode.Ignore;
            // Absolute position with all four offsets at zero stretches the element over its
            // parent, so contentRect matches the parent's size.
            style.position = Position.Absolute;
            style.left = 0f;
            style.right = 0f;
            style.top = 0f;
            style.bottom = 0f;
            generateVisualContent += Draw;
        }

        private void Draw(MeshGenerationContext context)
        {
            Painter2D p = context.painter2D;
            // The two axes scale independently, so a non-16:9 rect stretches the art. At 800×900,
            // sx is 0.5 and sy is 1, and the sun's centre (1280, 150) lands at (640, 150). A
            // zero-size rect collapses every point to the origin.
            float sx = contentRect.width / 1600f;
            float sy = contentRect.height / 900f;
            Color ink = new Color32(58, 78, 52, 255);
            Color cream = new Color32(255, 250, 230, 255);
            Color orange = new Color32(220, 163, 70, 255);

            // Smiling sun with sketched rays.
            Ellipse(1280f, 150f, 46f, 45f, new Color32(238, 205, 131, 255), p, sx, sy);
            Stroke(1280f, 150f, 46f, 45f, p, sx, sy);
            for (int i = 0; i < 11; i++)
            {
                // Spaces 11 rays evenly around the sun, each running from radius 59 to radius 78.
                // Ray 0 goes from (1339, 150) to (1358, 150).
                float angle = i * Mathf.PI * 2f / 11f;
                Curve(
                    1280f + Mathf.Cos(angle) * 59f,
                    150f + Mathf.Sin(angle) * 59f,
                    1280f + Mathf.Cos(angle) * 78f,
                    150f + Mathf.Sin(angle) * 78f,
                    orange,
                    4f,
                    p,
                    sx,
                    sy);
            }

            Ellipse(1267f, 145f, 3f, 4f, ink, p, sx, sy);
            Ellipse(1293f, 145f, 3f, 4f, ink, p, sx, sy);
            Curve(1268f, 162f, 1280f, 169f, ink, 2f, p, sx, sy);
            Curve(1280f, 169f, 1294f, 161f, ink, 2f, p, sx, sy);

            Cloud(250f, 160f, p, sx, sy);
            Cloud(1090f, 330f, p, sx, sy);

            // Rolling green hills.
            p.fillColor = new Color32(204, 216, 178, 255);
            // Each hill is closed down the right edge and along the bottom of the design space, so
            // its fill reaches the bottom of the element. The second, darker band is drawn
            // afterwards and covers the lower part of the first.
            p.BeginPath();
            p.MoveTo(Vec(0f, 600f, sx, sy));
            p.BezierCurveTo(Vec(280f, 440f, sx, sy), Vec(370f, 590f, sx, sy), Vec(800f, 570f, sx, sy));
            p.BezierCurveTo(Vec(1190f, 500f, sx, sy), Vec(1400f, 470f, sx, sy), Vec(1600f, 540f, sx, sy));
            p.LineTo(Vec(1600f, 900f, sx, sy));
            p.LineTo(Vec(0f, 900f, sx, sy));
            p.ClosePath();
            p.Fill();

            p.fillColor = new Color32(169, 191, 143, 255);
            p.BeginPath();
            p.MoveTo(Vec(0f, 720f, sx, sy));
            p.BezierCurveTo(Vec(400f, 590f, sx, sy), Vec(600f, 690f, sx, sy), Vec(930f, 660f, sx, sy));
            p.BezierCurveTo(Vec(1250f, 640f, sx, sy), Vec(1430f, 680f, sx, sy), Vec(1600f, 590f, sx, sy));
            p.LineTo(Vec(1600f, 900f, sx, sy));
            p.LineTo(Vec(0f, 900f, sx, sy));
            p.ClosePath();
            p.Fill();

            // A small gabled coop with coral roof, crossed door and round window.
            p.fillColor = new Color32(236, 200, 156, 255);
            p.BeginPath();
            p.MoveTo(Vec(150f, 548f, sx, sy));
            p.LineTo(Vec(155f, 430f, sx, sy));
            p.LineTo(Vec(280f, 426f, sx, sy));
            p.LineTo(Vec(286f, 548f, sx, sy));
            p.ClosePath();
            p.Fill();

            p.fillColor = new Color32(206, 111, 79, 255);
            p.BeginPath();
            p.MoveTo(Vec(132f, 441f, sx, sy));
            p.LineTo(Vec(210f, 375f, sx, sy));
            p.LineTo(Vec(302f, 434f, sx, sy));
            p.ClosePath();
            p.Fill();
            // The ink edges are drawn after the fills so they sit on top. The window at (215, 452)
            // is drawn with Stroke and gets only an outline, with no fill.
            Curve(132f, 441f, 210f, 375f, ink, 3f, p, sx, sy);
            Curve(210f, 375f, 302f, 434f, ink, 3f, p, sx, sy);
            Curve(132f, 441f, 302f, 434f, ink, 3f, p, sx, sy);
            Curve(150f, 442f, 150f, 548f, ink, 3f, p, sx, sy);
            Curve(285f, 438f, 286f, 548f, ink, 3f, p, sx, sy);
            Curve(193f, 548f, 195f, 482f, ink, 3f, p, sx, sy);
            Curve(195f, 482f, 242f, 480f, ink, 3f, p, sx, sy);
            Curve(242f, 480f, 243f, 548f, ink, 3f, p, sx, sy);
            Curve(197f, 486f, 239f, 543f, ink, 2f, p, sx, sy);
            Curve(239f, 486f, 197f, 543f, ink, 2f, p, sx, sy);
            Stroke(215f, 452f, 12f, 12f, p, sx, sy);

            // Fence posts stand 53 units apart, at x = 1220 through 1432. Odd posts have their
            // tops 8 units lower (471 rather than 463), and the two rails are drawn across them
            // afterwards.
            for (int i = 0; i < 5; i++)
            {
                float x = 1220 + i * 53;
                Curve(x, 553f, x + 4f, 463 + ((i % 2) * 8), ink, 4f, p, sx, sy);
            }
            Curve(1210f, 490f, 1454f, 493f, ink, 3f, p, sx, sy);
            Curve(1214f, 522f, 1450f, 518f, ink, 3f, p, sx, sy);

            // The central cream hen.
            Line(780f, 448f, 775f, 478f, orange, 5f, p, sx, sy);
            Line(817f, 449f, 825f, 478f, orange, 5f, p, sx, sy);
            Line(775f, 478f, 760f, 478f, orange, 4f, p, sx, sy);
            Line(825f, 478f, 840f, 478f, orange, 4f, p, sx, sy);
            Ellipse(797f, 405f, 66f, 49f, cream, p, sx, sy);
            Ellipse(838f, 364f, 31f, 38f, cream, p, sx, sy);
            p.fillColor = cream;
            p.BeginPath();
            p.MoveTo(Vec(750f, 400f, sx, sy));
            p.LineTo(Vec(715f, 361f, sx, sy));
            p.LineTo(Vec(721f, 413f, sx, sy));
            p.LineTo(Vec(753f, 431f, sx, sy));
            p.ClosePath();
            p.Fill();
            Ellipse(827f, 327f, 11f, 13f, new Color32(178, 83, 57, 255), p, sx, sy);
            Ellipse(843f, 325f, 11f, 15f, new Color32(178, 83, 57, 255), p, sx, sy);
            Ellipse(856f, 331f, 9f, 11f, new Color32(178, 83, 57, 255), p, sx, sy);
            p.fillColor = orange;
            p.BeginPath();
            p.MoveTo(Vec(863f, 357f, sx, sy));
            p.LineTo(Vec(887f, 367f, sx, sy));
            p.LineTo(Vec(863f, 376f, sx, sy));
            p.ClosePath();
            p.Fill();
            Ellipse(850f, 354f, 4f, 5f, ink, p, sx, sy);
            // Draws a light wing curve first. The same path is traced again in ink at width 2,
            // with control points offset by one unit, further down.
            p.strokeColor = new Color32(211, 200, 159, 255);
            p.lineWidth = 3f * sx;
            p.BeginPath();
            p.MoveTo(Vec(769f, 397f, sx, sy));
            p.BezierCurveTo(Vec(800f, 381f, sx, sy), Vec(824f, 418f, sx, sy), Vec(780f, 428f, sx, sy));
            p.Stroke();
            p.strokeColor = ink;
            p.lineWidth = 3f * sx;
            // Outlines tail, belly, neck, head and back as one continuous path that starts and
            // ends at (748, 390).
            p.BeginPath();
            p.MoveTo(Vec(748f, 390f, sx, sy));
            p.LineTo(Vec(715f, 361f, sx, sy));
            p.LineTo(Vec(721f, 413f, sx, sy));
            p.BezierCurveTo(Vec(729f, 452f, sx, sy), Vec(810f, 476f, sx, sy), Vec(849f, 427f, sx, sy));
            p.BezierCurveTo(Vec(862f, 407f, sx, sy), Vec(863f, 399f, sx, sy), Vec(861f, 388f, sx, sy));
            p.BezierCurveTo(Vec(883f, 351f, sx, sy), Vec(853f, 320f, sx, sy), Vec(830f, 328f, sx, sy));
            p.BezierCurveTo(Vec(805f, 331f, sx, sy), Vec(806f, 350f, sx, sy), Vec(807f, 359f, sx, sy));
            p.BezierCurveTo(Vec(786f, 352f, sx, sy), Vec(754f, 367f, sx, sy), Vec(748f, 390f, sx, sy));
            p.Stroke();
            Curve(864f, 357f, 887f, 367f, ink, 2f, p, sx, sy);
            Curve(887f, 367f, 864f, 376f, ink, 2f, p, sx, sy);
            // Ink Curves retrace the orange legs and feet drawn earlier, giving them a sketched
            // outline.
            Curve(779f, 450f, 776f, 478f, ink, 2f, p, sx, sy);
            Curve(776f, 478f, 760f, 480f, ink, 2f, p, sx, sy);
            Curve(817f, 450f, 825f, 478f, ink, 2f, p, sx, sy);
            Curve(825f, 478f, 842f, 478f, ink, 2f, p, sx, sy);
            p.strokeColor = ink;
            p.lineWidth = 2f * sx;
            p.BeginPath();
            p.MoveTo(Vec(769f, 397f, sx, sy));
            p.BezierCurveTo(Vec(801f, 382f, sx, sy), Vec(825f, 419f, sx, sy), Vec(780f, 428f, sx, sy));
            p.Stroke();

            // Two green underline strokes.
            Curve(630f, 267f, 945f, 270f, new Color32(116, 155, 82, 255), 3f, p, sx, sy);
            Curve(675f, 277f, 901f, 275f, new Color32(116, 155, 82, 255), 2f, p, sx, sy);

            // Two small orange chickens.
            for (int i = 0; i < 2; i++)
            {
                // The second chicken sits 92 units right of the first and 12 units higher, at
                // (1212, 798).
                float x = 1120 + i * 92;
                float y = 810 - i * 12;
                Ellipse(x, y, 24f, 19f, orange, p, sx, sy);
                Stroke(x, y, 24f, 19f, p, sx, sy);
                Ellipse(x + 18f, y - 17f, 13f, 15f, orange, p, sx, sy);
                Stroke(x + 18f, y - 17f, 13f, 15f, p, sx, sy);
                Ellipse(x + 22f, y - 20f, 2f, 3f, ink, p, sx, sy);
                Curve(x + 30f, y - 18f, x + 40f, y - 12f, orange, 3f, p, sx, sy);
                Curve(x - 8f, y + 17f, x - 10f, y + 29f, ink, 2f, p, sx, sy);
                Curve(x + 9f, y + 18f, x + 13f, y + 28f, ink, 2f, p, sx, sy);
            }

            // Grass tufts, leaving the chickens clear.
            for (int i = 0; i < 35; i++)
            {
                // The modular steps give a fixed pseudo-scattered layout that is the same on every
                // redraw. For i = 1 the tuft is at (182, 828). For i = 8, x is 1141, which falls
                // in the skipped band where the chickens stand.
                float x = 45 + (i * 137 % 1500);
                float y = 785 + (i * 43 % 69);
                if (x > 1060f && x < 1260f) continue;
                Color32 g = new Color32(113, 145, 73, 255);
                Curve(x, y, x - 7f, y - 15f, g, 2f, p, sx, sy);
                Curve(x, y, x + 3f, y - 23f, g, 2f, p, sx, sy);
                Curve(x, y, x + 12f, y - 12f, g, 2f, p, sx, sy);
            }
            float[] trees = { 100f, 145f, 1410f, 1460f };
            foreach (float x in trees)
            {
                // Each of the four trees is a leaning trunk with two branch lines.
                Line(x, 820f, x - 8f, 765f, ink, 3f, p, sx, sy);
                Line(x - 6f, 787f, x - 26f, 773f, ink, 3f, p, sx, sy);
                Line(x - 5f, 796f, x + 15f, 777f, ink, 3f, p, sx, sy);
            }
        }

        /// <summary>
        /// Maps design-space coordinates to element pixels. Every point passes through here, so
        /// changing the 1600×900 basis in Draw rescales the whole scene.
        /// </summary>
        private static Vector2 Vec(float x, float y, float sx, float sy) { return new Vector2(x * sx, y * sy); }

        private static void Ellipse(float x, float y, float rx, float ry, Color color, Painter2D p, float sx, float sy)
        {
            // Four cubic Béziers with control points at K × radius approximate a quarter ellipse
            // each. K is the standard quarter-circle constant, about 0.5523.
            const float K = 0.5522848f;
            p.fillColor = color;
            p.BeginPath();
            p.MoveTo(Vec(x + rx, y, sx, sy));
            p.BezierCurveTo(Vec(x + rx, y + ry * K, sx, sy), Vec(x + rx * K, y + ry, sx, sy), Vec(x, y + ry, sx, sy));
            p.BezierCurveTo(Vec(x - rx * K, y + ry, sx, sy), Vec(x - rx, y + ry * K, sx, sy), Vec(x - rx, y, sx, sy));
            p.BezierCurveTo(Vec(x - rx, y - ry * K, sx, sy), Vec(x - rx * K, y - ry, sx, sy), Vec(x, y - ry, sx, sy));
            p.BezierCurveTo(Vec(x + rx * K, y - ry, sx, sy), Vec(x + rx, y - ry * K, sx, sy), Vec(x + rx, y, sx, sy));
            p.ClosePath();
            p.Fill();
        }

        private static void Line(float x, float y, float x2, float y2, Color color, float width, Painter2D p, float sx, float sy)
        {
            p.strokeColor = color;
            // Line width follows the horizontal scale only, so strokes do not thicken when only
            // the height grows.
            p.lineWidth = width * sx;
            p.BeginPath();
            p.MoveTo(Vec(x, y, sx, sy));
            p.LineTo(Vec(x2, y2, sx, sy));
            p.Stroke();
        }

        /// <summary>
        /// Draws a hand-drawn-looking segment with 12 straight pieces. Each interior point is
        /// shifted by up to 1.7 units along (+1, −1). The sin(t·π) factor is zero at both ends, so
        /// the endpoints stay on the given coordinates. Because the offset depends only on i and x,
        /// the wobble is the same on every redraw.
        /// </summary>
        private static void Curve(float x, float y, float x2, float y2, Color color, float width, Painter2D p, float sx, float sy)
        {
            p.strokeColor = color;
            p.lineWidth = width * sx;
            p.BeginPath();
            p.MoveTo(Vec(x, y, sx, sy));
            for (int i = 1; i <= 12; i++)
            {
                float t = i / 12f;
                float wobble = Mathf.Sin(i * 2.1f + x) * 1.7f * Mathf.Sin(t * Mathf.PI);
                p.LineTo(Vec(Mathf.Lerp(x, x2, t) + wobble, Mathf.Lerp(y, y2, t) - wobble, sx, sy));
            }
            p.Stroke();
        }

        private static void Stroke(float x, float y, float rx, float ry, Painter2D p, float sx, float sy)
        {
            p.strokeColor = new Color32(58, 78, 52, 255);
            p.lineWidth = 2.5f * sx;
            p.BeginPath();
            // Takes 41 points from angle 0 to 2π in π/20 steps, so the last point meets the first.
            // The radius varies by ±2.5% with seven bumps, giving the ellipse a sketched outline
            // that is always in ink at width 2.5.
            for (int part = 0; part <= 40; part++)
            {
                float angle = part * Mathf.PI / 20f;
                float wobble = 1f + 0.025f * Mathf.Sin(angle * 7f);
                Vector2 point = Vec(x + Mathf.Cos(angle) * rx * wobble, y + Mathf.Sin(angle) * ry * wobble, sx, sy);
                if (part == 0) p.MoveTo(point); else p.LineTo(point);
            }
            p.Stroke();
        }

        private static void Cloud(float x, float y, Painter2D p, float sx, float sy)
        {
            Color32 ink = new Color32(58, 78, 52, 255), cream = new Color32(255, 250, 230, 255);
            // Three overlapping cream ellipses form the cloud body. The ink outline is then traced
            // as a separate path around them and is not tied to the ellipse edges.
            Ellipse(x, y, 55f, 20f, cream, p, sx, sy);
            Ellipse(x - 22f, y - 15f, 25f, 24f, cream, p, sx, sy);
            Ellipse(x + 12f, y - 21f, 29f, 30f, cream, p, sx, sy);
            p.strokeColor = ink; p.lineWidth = 2f * sx;
            p.BeginPath();
            p.MoveTo(Vec(x - 55f, y, sx, sy));
            p.BezierCurveTo(Vec(x - 65f, y - 26f, sx, sy), Vec(x - 40f, y - 44f, sx, sy), Vec(x - 20f, y - 31f, sx, sy));
            p.BezierCurveTo(Vec(x - 8f, y - 68f, sx, sy), Vec(x + 47f, y - 49f, sx, sy), Vec(x + 38f, y - 16f, sx, sy));
            p.BezierCurveTo(Vec(x + 72f, y - 23f, sx, sy), Vec(x + 76f, y + 22f, sx, sy), Vec(x + 38f, y + 20f, sx, sy));
            p.LineTo(Vec(x - 37f, y + 20f, sx, sy));
            p.ClosePath();
            p.Stroke();
        }
    }
}
