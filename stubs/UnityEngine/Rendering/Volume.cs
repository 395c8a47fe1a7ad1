// Stand-in for the SRP Volume framework: Volume, VolumeProfile with its components, and override-able parameters.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only holds and copies profiles: there is no weight, priority or global/local setting, and
    /// nothing blends it into a volume stack, whereas in SRP enabled volumes are blended into the
    /// stack a camera renders with.
    /// </summary>
    public sealed class Volume : Behaviour
    {
        public VolumeProfile sharedProfile;
        [NonSerialized] VolumeProfile instance;

        public VolumeProfile profile
        {
            get
            {
                if (!instance) instance = sharedProfile ? sharedProfile.Copy() : ScriptableObject.CreateInstance<VolumeProfile>();
                return instance;
            }
            set => instance = value;
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            if (TryGet(out T existing)) throw new InvalidOperationException("Component already exists in the volume");
            var component = ScriptableObject.CreateInstance<T>();
            component.name = typeof(T).Name;
            if (overrides) foreach (var p in component.Parameters()) p.overrideState = true;
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T match && match) { component = match; return true; }
            component = null;
            return false;
        }

        internal VolumeProfile Copy()
        {
            var copy = ScriptableObject.CreateInstance<VolumeProfile>();
            copy.name = name + "(Clone)";
            foreach (var c in components) if (c) copy.components.Add(c.Copy());
            return copy;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        internal IEnumerable<VolumeParameter> Parameters()
        {
            foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(this) is VolumeParameter p) yield return p;
        }

        internal VolumeComponent Copy()
        {
            var copy = (VolumeComponent)Activator.CreateInstance(GetType(), true);
            copy.name = name;
            foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(this) is VolumeParameter p) f.SetValue(copy, p.Clone());
            return copy;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
        internal VolumeParameter Clone() => (VolumeParameter)MemberwiseClone();
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter(T value = default, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        readonly float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Math.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        readonly float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Math.Clamp(value, min, max); }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { }
    }
}
