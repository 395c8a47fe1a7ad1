// Stand-in for Unity's rendering enums (UnityEngine.Rendering and UnityEngine): values as Unity numbers them.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum RenderQueue { Geometry = 2000, Transparent = 3000 }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum AmbientMode { Skybox = 0, Trilight = 1 }
}

namespace UnityEngine
{
    public enum FogMode { Linear = 1, ExponentialSquared = 3 }
    public enum LightShadows { None = 0, Soft = 2 }
    public enum CameraType { Game = 1 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Bilinear = 1 }
}
