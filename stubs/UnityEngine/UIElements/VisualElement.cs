// Stand-in for UI Toolkit's VisualElement: a real element tree with classes, inline style, enabled state, focus and vector content.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Ignore = 1 }

    public abstract class Focusable
    {
        internal static Focusable focused;
        /// <summary>
        /// Any element takes focus with no check of whether it can be focused, unlike Unity.
        /// </summary>
        public virtual void Focus() { focused = this; }
    }

    public class VisualElement : Focusable
    {
        internal readonly List<VisualElement> kids = new List<VisualElement>();
        internal readonly List<string> classes = new List<string>();
        internal List<StyleSheet> sheets;
        internal UIDocument document;
        internal bool enabledSelf = true;
        internal List<Delegate> changeCallbacks;
        readonly InlineStyle inline = new InlineStyle();

        public VisualElement() { }

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style => inline;
        public IResolvedStyle resolvedStyle => new Resolved(this);
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        /// <summary>
        /// Padding and border are not subtracted, so this is the element's whole size, unlike
        /// Unity's contentRect.
        /// </summary>
        public Rect contentRect => new Rect(0, 0, Width(), Height());
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        internal virtual VisualElement container => this;
        public VisualElement this[int index] => container.kids[index];
        public IEnumerable<VisualElement> Children() => container.kids;

        public void Add(VisualElement child) => Insert(container.kids.Count, child);
        public void Insert(int index, VisualElement child) => container.Adopt(index, child);
        internal void Adopt(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child.parent == this && kids.IndexOf(child) < index) index--;
            child.RemoveFromHierarchy();
            kids.Insert(Math.Min(index, kids.Count), child);
            child.parent = this;
        }
        public void Clear()
        {
            foreach (var k in container.kids) k.parent = null;
            container.kids.Clear();
        }
        public void RemoveFromHierarchy()
        {
            parent?.kids.Remove(this);
            parent = null;
        }

        public void AddToClassList(string className) { if (!classes.Contains(className)) classes.Add(className); }
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else classes.Remove(className); }
        public void SetEnabled(bool value) => enabledSelf = value;

        internal void Notify<T>(T previous, T next)
        {
            if (changeCallbacks == null) return;
            var evt = new ChangeEvent<T>(previous, next);
            foreach (var cb in changeCallbacks.ToArray()) (cb as EventCallback<ChangeEvent<T>>)?.Invoke(evt);
        }
        internal bool Displayed => style.display != DisplayStyle.None;
        /// <summary>
        /// With no layout engine, width is the inline style width resolved against the parent's
        /// width, or the parent's full width when unset, and a document root takes the screen
        /// width; Unity sizes elements by flex layout.
        /// </summary>
        internal float Width() => document != null ? Screen.width : Size(style.width, parent == null ? 0 : parent.Width());
        internal float Height() => document != null ? Screen.height : Size(style.height, parent == null ? 0 : parent.Height());
        static float Size(StyleLength l, float parentSize) => l.set ? l.v.Resolve(parentSize) : parentSize;

        sealed class Resolved : IResolvedStyle
        {
            readonly VisualElement e;
            public Resolved(VisualElement e) { this.e = e; }
            public float width => e.Width();
            public float height => e.Height();
        }
    }

    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement e;
        internal VisualElementStyleSheetSet(VisualElement e) { this.e = e; }
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet is null) return;
            (e.sheets ??= new List<StyleSheet>()).Add(styleSheet);
        }
    }

    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
        {
            if (e == null) return null;
            if ((name == null || e.name == name) && (className == null || e.classes.Contains(className))) return e;
            foreach (var k in e.kids) { var hit = Q(k, name, className); if (hit != null) return hit; }
            return null;
        }
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement e) { painter2D = new Painter2D(e); }
        public Painter2D painter2D { get; }
    }
}
