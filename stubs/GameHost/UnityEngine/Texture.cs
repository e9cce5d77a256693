// Stand-in for Unity's engine (UnityEngine): textures and sprites; the settings and pixels set on them are not kept.

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, BC7 = 25 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public FilterMode filterMode { set { } }
        public TextureWrapMode wrapMode { set { } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        /// <summary>
        /// The pixel is discarded here, while Unity stores it in the texture's CPU copy for reading
        /// back.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
    }
}
