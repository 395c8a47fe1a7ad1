// Stand-in for Unity's immediate-mode GUI: OnGUI calls are recorded per frame; a button clicked by the driver fires in the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal enum Kind { Box, Label, Button, Texture }
        internal sealed class Entry { public Kind kind; public Rect rect; public string text; public bool enabled; public Color color; public Texture texture; }

        internal static List<Entry> current = new List<Entry>(), last = new List<Entry>();
        internal static string pendingClick, activeClick;

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        static void Add(Kind kind, Rect rect, string text, Texture texture = null) =>
            current.Add(new Entry { kind = kind, rect = rect, text = text ?? "", enabled = enabled, color = color, texture = texture });

        public static void Box(Rect position, string text) => Add(Kind.Box, position, text);
        public static void Label(Rect position, string text) => Add(Kind.Label, position, text);
        public static void DrawTexture(Rect position, Texture image) => Add(Kind.Texture, position, null, image);

        /// <summary>
        /// Clicks are matched by button text, not by a mouse position inside the rect as in Unity;
        /// when several buttons share the text, the first one drawn in the pass takes the click.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            Add(Kind.Button, position, text);
            if (!enabled || activeClick == null || activeClick != (text ?? "")) return false;
            activeClick = null;
            return true;
        }

        /// <summary>
        /// Returns scrollPosition unchanged and records nothing, unlike Unity, which draws
        /// scrollbars, clips to position and returns the position moved by input.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
            => scrollPosition;

        public static void EndScrollView() { }

        internal static void BeginPass()
        {
            current = new List<Entry>();
            activeClick = pendingClick; pendingClick = null;
            color = Color.white; enabled = true;
        }

        internal static void EndPass()
        {
            last = current;
            activeClick = null;
        }

        internal static void ResetState()
        {
            current = new List<Entry>(); last = new List<Entry>();
            pendingClick = activeClick = null;
            color = Color.white; enabled = true;
        }
    }

    internal static partial class EngineHooks
    {
        static partial void BeginGUIPass() => GUI.BeginPass();
        static partial void EndGUIPass() => GUI.EndPass();
    }
}
