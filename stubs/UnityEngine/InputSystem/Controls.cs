// Stand-in for the Input System's controls: buttons/keys with press edges tied to the frame count, and the mouse delta.
namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        public override float ReadValue() => m_Value;
    }

    public class ButtonControl : AxisControl
    {
        int pressFrame = -1;
        public bool isPressed => m_Value > 0.5f;
        public bool wasPressedThisFrame => isPressed && pressFrame == Time.frameCount;
        internal void Set(bool down)
        {
            if (down && !isPressed) pressFrame = Time.frameCount;
            m_Value = down ? 1f : 0f;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;
        public override Vector2 ReadValue() => m_Value;
    }

    public class DeltaControl : Vector2Control { }
}
