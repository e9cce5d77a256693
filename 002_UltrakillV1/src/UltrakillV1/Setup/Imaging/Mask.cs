/*
 * Stores one float per pixel in a single row-major array, indexed as y * Width + x, and can fill
 * that array from an image's alpha channel.
 */
namespace UltrakillV1.Setup.Imaging
{
    /// <summary>Grayscale mask 0..1, one float per pixel.</summary>
    public sealed class Mask
    {
        public readonly int Width, Height;
        public readonly float[] Values;
        public Mask(int width, int height) { Width = width; Height = height; Values = new float[width * height]; }
        public float this[int x, int y]
        {
            get => Values[y * Width + x];
            set => Values[y * Width + x] = value;
        }

        /// <summary>The image's own alpha as a mask.</summary>
        public static Mask AlphaOf(RgbaImage image)
        {
            var m = new Mask(image.Width, image.Height);
            int n = image.Width * image.Height;
            // Reads every fourth pixel entry starting at offset 3, which is the alpha of each
            // four-channel pixel.
            for (int i = 0; i < n; i++) m.Values[i] = image.Pixels[i * 4 + 3];
            return m;
        }
    }
}
