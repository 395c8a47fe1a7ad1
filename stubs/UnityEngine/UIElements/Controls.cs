// Stand-in for UI Toolkit controls: TextElement, Label, Button, BaseField/Slider with ChangeEvent callbacks, ScrollView, Foldout.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
    }

    public class Label : TextElement
    {
        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public Button() { }
        public Button(Action clickEvent) { clicked += clickEvent; }
        public event Action clicked;
        internal bool Click()
        {
            if (!enabledInHierarchy) return false;
            clicked?.Invoke();
            return true;
        }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class ChangeEvent<T>
    {
        internal ChangeEvent(T previous, T next) { previousValue = previous; newValue = next; }
        internal readonly T previousValue;
        public T newValue { get; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement e) || callback == null) return false;
            (e.changeCallbacks ??= new List<Delegate>()).Add(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        internal string label;
        TValueType _value;
        protected BaseField(string label) { this.label = label; }
        internal virtual TValueType Filter(TValueType v) => v;
        public virtual TValueType value
        {
            get => _value;
            set
            {
                var next = Filter(value);
                if (EqualityComparer<TValueType>.Default.Equals(_value, next)) return;
                var previous = _value;
                _value = next;
                Notify(previous, next);
            }
        }
    }

    public enum SliderDirection { Horizontal = 0 }

    public class Slider : BaseField<float>
    {
        internal readonly float lowValue, highValue;
        public Slider(float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }
        /// <summary>
        /// The direction and pageSize arguments are dropped here; in Unity they set the slider's
        /// orientation and how far a click on the track moves the value.
        /// </summary>
        public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : base(label)
        {
            lowValue = start; highValue = end;
        }
        internal override float Filter(float v) => lowValue < highValue ? Math.Clamp(v, lowValue, highValue) : Math.Clamp(v, highValue, lowValue);
    }

    public enum ScrollViewMode { Vertical = 0 }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement();
        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode) { Adopt(0, content); }
        internal override VisualElement container => content;
    }

    public class Foldout : VisualElement
    {
        readonly VisualElement content = new VisualElement();
        bool _value = true;
        public Foldout() { Adopt(0, content); }
        internal override VisualElement container => content;
        public string text { get; set; }
        public bool value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                content.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
                Notify(!value, value);
            }
        }
    }
}
