// Stand-in for URP's additional light data and post-processing overrides (ColorAdjustments, WhiteBalance, SplitToning, Bloom, Vignette).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalAdditionalLightData : MonoBehaviour
    {
        public Vector2 lightCookieSize = Vector2.one;
        public Vector2 lightCookieOffset = Vector2.zero;
    }

    public static class LightExtensions
    {
        public static UniversalAdditionalLightData GetUniversalAdditionalLightData(this Light light)
        {
            var data = light.GetComponent<UniversalAdditionalLightData>();
            return data ? data : light.gameObject.AddComponent<UniversalAdditionalLightData>();
        }
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class SplitToning : VolumeComponent
    {
        public ColorParameter shadows = new ColorParameter(new Color(.5f, .5f, .5f, 1f), false, false, true);
        public ColorParameter highlights = new ColorParameter(new Color(.5f, .5f, .5f, 1f), false, false, true);
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(.7f, 0f, 1f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(.2f, .01f, 1f);
    }
}
