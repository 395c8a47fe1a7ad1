// Stand-in for UI Toolkit inline styles: IStyle, the Style* value types (kept as set, compared like Unity) and style enums.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex = 0, None = 1 }
    public enum Position { Absolute = 1 }
    public enum Align { Center = 2 }
    public enum Justify { Center = 1 }
    public enum WhiteSpace { Normal = 0 }

    public struct StyleEnum<T> where T : struct
    {
        internal T v; internal bool set;
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { v = v, set = true };
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.set == b.set && EqualityComparer<T>.Default.Equals(a.v, b.v);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override string ToString() => set ? v.ToString() : "Null";
    }

    public struct Length
    {
        internal float v; internal bool percent;
        public static Length Percent(float value) => new Length { v = value, percent = true };
        internal float Resolve(float parent) => percent ? parent * v / 100f : v;
        public override string ToString() => percent ? v + "%" : v + "px";
    }

    public struct StyleLength
    {
        internal Length v; internal bool set;
        public static implicit operator StyleLength(float px) => new StyleLength { v = new Length { v = px }, set = true };
        public static implicit operator StyleLength(Length l) => new StyleLength { v = l, set = true };
        public override string ToString() => set ? v.ToString() : "Null";
    }

    public struct StyleFloat
    {
        internal float v; internal bool set;
        public static implicit operator StyleFloat(float v) => new StyleFloat { v = v, set = true };
        public override string ToString() => set ? v.ToString() : "Null";
    }

    public struct StyleColor
    {
        internal Color v; internal bool set;
        public static implicit operator StyleColor(Color c) => new StyleColor { v = c, set = true };
    }

    public struct Cursor
    {
        public Texture2D texture { get; set; }
        public Vector2 hotspot { get; set; }
    }

    public struct StyleCursor
    {
        internal Cursor v; internal bool set;
        public static implicit operator StyleCursor(Cursor c) => new StyleCursor { v = c, set = true };
    }

    public struct Angle
    {
        internal float degrees;
        public Angle(float value) { degrees = value; }
        public static implicit operator Angle(float value) => new Angle(value);
    }

    public struct Rotate
    {
        internal Angle angle;
        public Rotate(Angle angle) { this.angle = angle; }
    }

    public struct StyleRotate
    {
        internal Rotate v; internal bool set;
        public static implicit operator StyleRotate(Rotate r) => new StyleRotate { v = r, set = true };
    }

    public struct FontDefinition
    {
        internal Font font;
        public static FontDefinition FromFont(Font f) => new FontDefinition { font = f };
    }

    public struct StyleFontDefinition
    {
        internal FontDefinition v; internal bool set;
        public static implicit operator StyleFontDefinition(FontDefinition f) => new StyleFontDefinition { v = f, set = true };
    }

    public interface IStyle
    {
        StyleEnum<Align> alignItems { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleLength bottom { get; set; }
        StyleColor color { get; set; }
        StyleCursor cursor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength height { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength left { get; set; }
        StyleFloat opacity { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength right { get; set; }
        StyleRotate rotate { get; set; }
        StyleLength top { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength width { get; set; }
    }

    /// <summary>
    /// Plain storage: assigning a property here triggers no relayout or repaint, while in Unity a
    /// change to an element's inline style marks its styles as changed so layout and rendering
    /// update.
    /// </summary>
    sealed class InlineStyle : IStyle
    {
        public StyleEnum<Align> alignItems { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleLength bottom { get; set; }
        public StyleColor color { get; set; }
        public StyleCursor cursor { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength height { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleLength left { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleLength right { get; set; }
        public StyleRotate rotate { get; set; }
        public StyleLength top { get; set; }
        public StyleFontDefinition unityFontDefinition { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleLength width { get; set; }
    }

    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
    }
}
