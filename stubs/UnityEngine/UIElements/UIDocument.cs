// Stand-in for UI Toolkit's UIDocument, PanelSettings and style sheet assets: a document's root is sized to the screen.
using System;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { ScaleWithScreenSize = 2 }
    public enum PanelScreenMatchMode { MatchWidthOrHeight = 0 }

    public class StyleSheet : ScriptableObject { }
    public class ThemeStyleSheet : StyleSheet { }

    /// <summary>
    /// Scale mode, match and reference resolution are only stored; nothing here rescales the root
    /// for them.
    /// </summary>
    public class PanelSettings : ScriptableObject
    {
        public PanelScaleMode scaleMode { get; set; }
        public PanelScreenMatchMode screenMatchMode { get; set; }
        public float match { get; set; }
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public ThemeStyleSheet themeStyleSheet { get; set; }
    }

    public class UIDocument : MonoBehaviour
    {
        [NonSerialized] VisualElement root;
        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }
        public VisualElement rootVisualElement => root ??= new VisualElement { name = gameObject.name + "-container", document = this };
        internal bool Live => this && isActiveAndEnabled;
    }
}
