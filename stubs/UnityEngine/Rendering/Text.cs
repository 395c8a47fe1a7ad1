// Stand-in for Unity's Font and TextMesh: a font with its atlas material and the rebuilt event, and a 3D text holding its font.
using System;

namespace UnityEngine
{
    public sealed class Font : Object
    {
        Material fontMaterial;
        public static event Action<Font> textureRebuilt;

        public Font() { }

        public Material material
        {
            get
            {
                if (!fontMaterial)
                    fontMaterial = new Material(Shader.Find("GUI/Text Shader"))
                    { name = "Font Material", mainTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "Font Texture" } };
                return fontMaterial;
            }
            set => fontMaterial = value;
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public Font font;
    }
}
