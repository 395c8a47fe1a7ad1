// Stand-in for UI Toolkit's Painter2D: builds flattened vector paths and records each Fill/Stroke for the host and tests.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum LineJoin { Round = 2 }
    public enum LineCap { Round = 1 }
    public enum ArcDirection { Clockwise = 0 }
    public enum FillRule { NonZero = 0 }

    public class Painter2D
    {
        readonly VisualElement owner;
        List<Vector2> points = new List<Vector2>();
        bool closed;
        internal Painter2D(VisualElement owner) { this.owner = owner; }

        public Color fillColor { get; set; } = Color.white;
        public Color strokeColor { get; set; } = Color.black;
        public float lineWidth { get; set; } = 1f;
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }

        Vector2 Last => points.Count > 0 ? points[points.Count - 1] : Vector2.zero;
        public void BeginPath() { points = new List<Vector2>(); closed = false; }
        /// <summary>
        /// MoveTo only appends a point, so subpaths join into one polyline, unlike Unity, where
        /// MoveTo starts a new subpath.
        /// </summary>
        public void MoveTo(Vector2 pos) => points.Add(pos);
        public void LineTo(Vector2 pos) => points.Add(pos);
        public void ClosePath() => closed = true;

        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            var p0 = Last;
            for (int i = 1; i <= 8; i++)
            {
                float t = i / 8f;
                points.Add(new Vector2(B(p0.x, p1.x, p2.x, p3.x, t), B(p0.y, p1.y, p2.y, p3.y, t)));
            }
        }

        static float B(float a, float b, float c, float d, float t) { float u = 1 - t; return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d; }

        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise)
        {
            float a0 = startAngle.degrees, a1 = endAngle.degrees;
            while (a1 < a0) a1 += 360f;
            // Arcs flatten to one segment per 10 degrees, at least 4; for example, a 90-degree arc
            // gives 9 segments and 10 points.
            int steps = Math.Max(4, (int)Math.Ceiling((a1 - a0) / 10f));
            for (int i = 0; i <= steps; i++)
            {
                float a = (a0 + (a1 - a0) * i / steps) * MathF.PI / 180f;
                points.Add(new Vector2(center.x + MathF.Cos(a) * radius, center.y + MathF.Sin(a) * radius));
            }
        }

        public void Fill(FillRule fillRule = FillRule.NonZero) => Record(true, fillColor, 0f);
        public void Stroke() => Record(false, strokeColor, lineWidth);

        void Record(bool fill, Color color, float width)
        {
            if (points.Count == 0) return;
            UIDriver.painted.Add(new PaintedPath { element = owner, fill = fill, color = color, lineWidth = width, closed = closed, points = points.ToArray() });
        }
    }
}
