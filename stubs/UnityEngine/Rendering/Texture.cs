// Stand-in for Unity's Texture and Texture2D: size, sampling settings and a pixel buffer; nothing is uploaded.
namespace UnityEngine
{
    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        protected Texture() { }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        readonly int w, h;
        Color[] pixels;

        Texture2D() : this(1, 1, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The format, mip-chain and linear arguments are ignored; every texture holds a single
        /// level of Color pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new System.ArgumentException("Texture2D size must be positive");
            w = width; h = height; pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color(1f, 1f, 1f, 1f);
                }
                return white;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != w * h) throw new System.ArgumentException("SetPixels called with invalid number of pixels in the array");
            System.Array.Copy(colors, pixels, colors.Length);
        }

        public Color GetPixel(int x, int y) => pixels[Wrap(y, h) * w + Wrap(x, w)];
        int Wrap(int v, int n) => wrapMode == TextureWrapMode.Repeat ? (v % n + n) % n : System.Math.Clamp(v, 0, n - 1);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }
}
