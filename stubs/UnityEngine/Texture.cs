// Stand-in for Unity's Texture and Texture2D: size and sampling settings (pixels are not kept; nothing is uploaded).
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        public void SetPixels(Color[] colors) { }
        public void Apply() { }

        static Texture2D white;
        public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
    }
}
