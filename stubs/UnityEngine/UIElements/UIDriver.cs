// Stand-in driver for what a player sees and does with the UI (UI Toolkit documents, then IMGUI), plus the UI repaint/reset hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
    internal sealed class PaintedPath
    {
        public VisualElement element; public bool fill, closed; public Color color; public float lineWidth; public Vector2[] points;
    }

    public static class UIDriver
    {
        internal static readonly List<PaintedPath> painted = new List<PaintedPath>();

        public static List<string> DisplayedText()
        {
            var lines = new List<string>();
            foreach (var e in Shown(false))
            {
                if (e is Button b) lines.Add("[" + Caption(b) + "]" + (b.enabledInHierarchy ? "" : " (disabled)"));
                else if (e is TextElement t) { if (t.text != "") lines.Add(t.text); }
                else if (e is Slider s) lines.Add((string.IsNullOrEmpty(s.label) ? "slider" : s.label) + ": " + s.value.ToString("0.00", CultureInfo.InvariantCulture));
                else if (e is Foldout f && !string.IsNullOrEmpty(f.text)) lines.Add(f.text);
            }
            foreach (var g in GUI.last)
                if (g.kind == GUI.Kind.Button) lines.Add("[" + g.text + "]" + (g.enabled ? "" : " (disabled)"));
                else if (!string.IsNullOrEmpty(g.text)) lines.Add(g.text);
            return lines;
        }

        public static bool Click(string textPrefix)
        {
            var hits = Shown(true).Where(e => e.enabledInHierarchy && (e is Button || e is Foldout) && Caption(e).StartsWith(textPrefix, StringComparison.Ordinal)).ToList();
            var hit = hits.FirstOrDefault(e => Caption(e) == textPrefix) ?? hits.FirstOrDefault();
            if (hit is Button b) return b.Click();
            if (hit is Foldout f) { f.value = !f.value; return true; }
            var g = GUI.last.FirstOrDefault(x => x.kind == GUI.Kind.Button && x.enabled && x.text == textPrefix)
                ?? GUI.last.FirstOrDefault(x => x.kind == GUI.Kind.Button && x.enabled && x.text.StartsWith(textPrefix, StringComparison.Ordinal));
            if (g == null) return false;
            GUI.pendingClick = g.text;
            return true;
        }

        public static bool Slide(string labelPrefix, float value)
        {
            foreach (var e in Shown(true))
                if (e is Slider s && e.enabledInHierarchy && SliderName(s).StartsWith(labelPrefix, StringComparison.Ordinal)) { s.value = value; return true; }
            return false;
        }

        static string SliderName(Slider s)
        {
            if (!string.IsNullOrEmpty(s.label) || s.parent == null) return s.label ?? "";
            int i = s.parent.kids.IndexOf(s);
            return i > 0 && s.parent.kids[i - 1] is TextElement t ? t.text : "";
        }

        static string Caption(VisualElement e)
        {
            if (e is Foldout f) return f.text ?? "";
            var b = (Button)e;
            if (b.text != "") return b.text;
            return string.Join(" ", Walk(b, false).OfType<TextElement>().Where(t => !(t is Button) && t.text != "").Select(t => t.text));
        }

        static IEnumerable<UIDocument> Documents() =>
            Object.FindObjectsByType<UIDocument>().Where(d => d.Live).OrderBy(d => d.sortingOrder);

        // Displayed elements in tree order; the texts inside a caption-less button make its caption instead.
        static IEnumerable<VisualElement> Shown(bool forInput) =>
            Documents().SelectMany(d => Walk(d.rootVisualElement, !forInput)).Where(e => e is Button || !(e is TextElement) || !InCaptionless(e));

        static bool InCaptionless(VisualElement e)
        {
            for (var p = e.parent; p != null; p = p.parent) if (p is Button b && b.text == "") return true;
            return false;
        }

        static IEnumerable<VisualElement> Walk(VisualElement e, bool skipTransparent)
        {
            if (!e.Displayed || skipTransparent && e.style.opacity.set && e.style.opacity.v <= 0f) yield break;
            yield return e;
            foreach (var k in e.kids.ToArray()) foreach (var x in Walk(k, skipTransparent)) yield return x;
        }

        internal static void Repaint()
        {
            painted.Clear();
            foreach (var d in Documents()) Paint(d.rootVisualElement);
        }

        static void Paint(VisualElement e)
        {
            if (!e.Displayed) return;
            // Runs generateVisualContent on every displayed element at each repaint; Unity runs it
            // only for elements marked dirty.
            e.generateVisualContent?.Invoke(new MeshGenerationContext(e));
            foreach (var k in e.kids.ToArray()) Paint(k);
        }

        internal static void Reset()
        {
            painted.Clear();
            Focusable.focused = null;
            GUI.ResetState();
        }
    }
}

namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void RepaintUI() => UIElements.UIDriver.Repaint();
        static partial void ResetUI() => UIElements.UIDriver.Reset();
    }
}
