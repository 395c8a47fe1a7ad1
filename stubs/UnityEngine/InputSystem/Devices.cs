// Stand-in for the Input System's devices: Keyboard.current and Mouse.current, set by the engine driver each frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl { }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl
    {
        public int deviceId { get; internal set; }
    }

    public class Keyboard : InputDevice
    {
        static readonly string[] names = BuildNames();
        readonly Dictionary<string, KeyControl> keys = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Here this starts as a keyboard. In the Input System, Keyboard.current is null while no
        /// keyboard is connected, and Mouse.current behaves the same way.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal Keyboard()
        {
            // The id is fixed here, as it is for Mouse. The Input System assigns each device its
            // id when the device is added.
            deviceId = 1;
            foreach (var n in names) keys[n] = new KeyControl();
        }

        static string[] BuildNames()
        {
            var l = new List<string> { "space", "enter", "tab", "escape", "backspace", "leftShift", "rightShift", "leftCtrl", "rightCtrl",
                "leftAlt", "rightAlt", "upArrow", "downArrow", "leftArrow", "rightArrow" };
            for (char c = 'a'; c <= 'z'; c++) l.Add(c.ToString());
            for (int i = 0; i <= 9; i++) l.Add("digit" + i);
            for (int i = 1; i <= 12; i++) l.Add("f" + i);
            return l.ToArray();
        }

        internal static bool Known(string name) => name != null && current.keys.ContainsKey(name);

        internal void Tick(HashSet<string> held)
        {
            foreach (var kv in keys) kv.Value.Set(held.Contains(kv.Key));
        }

        public KeyControl aKey => keys["a"];
        public KeyControl bKey => keys["b"];
        public KeyControl cKey => keys["c"];
        public KeyControl dKey => keys["d"];
        public KeyControl eKey => keys["e"];
        public KeyControl fKey => keys["f"];
        public KeyControl gKey => keys["g"];
        public KeyControl hKey => keys["h"];
        public KeyControl lKey => keys["l"];
        public KeyControl qKey => keys["q"];
        public KeyControl rKey => keys["r"];
        public KeyControl sKey => keys["s"];
        public KeyControl tKey => keys["t"];
        public KeyControl wKey => keys["w"];
        public KeyControl f5Key => keys["f5"];
        public KeyControl f9Key => keys["f9"];
        public KeyControl tabKey => keys["tab"];
        public KeyControl escapeKey => keys["escape"];
        public KeyControl leftShiftKey => keys["leftShift"];
        public KeyControl rightShiftKey => keys["rightShift"];
    }

    public class Pointer : InputDevice
    {
        internal readonly DeltaControl m_Delta = new();
        public DeltaControl delta => m_Delta;
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; } = new Mouse();
        internal Mouse() => deviceId = 2;
    }
}
