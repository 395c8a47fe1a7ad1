// Stand-in for Unity's Light and RenderSettings: lighting values held for the game to read back.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public Texture cookie;
    }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
        public static float ambientIntensity, fogStartDistance, fogEndDistance;
        public static bool fog;
        public static FogMode fogMode;
        public static Material skybox;
        public static Light sun;

        static RenderSettings() => ClearAll();

        internal static void ClearAll()
        {
            ambientMode = Rendering.AmbientMode.Skybox; ambientIntensity = 1f;
            ambientSkyColor = new Color(.212f, .227f, .259f, 1f);
            ambientEquatorColor = new Color(.114f, .125f, .133f, 1f);
            ambientGroundColor = new Color(.047f, .043f, .035f, 1f);
            fog = false; fogMode = FogMode.ExponentialSquared; fogColor = new Color(.5f, .5f, .5f, 1f);
            fogStartDistance = 0f; fogEndDistance = 300f; skybox = null; sun = null;
        }
    }
}
