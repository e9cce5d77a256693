/*
 * Converts Texture2D pixel data between Unity's stored byte layouts and the float RgbaImage, which
 * holds four floats per pixel in RGBA order, each from 0 to 1. Decode(field) reads the format,
 * size and image bytes from a parsed asset and rejects unsupported formats through CanDecode. It
 * then passes to Decode(format, …), which unpacks each pixel of the uncompressed formats or hands
 * DXT1/DXT5 to DecodeBlocks, and flips the rows once at the end. Write goes the other way: it
 * flips the image back, packs it as RGBA32 or RGB24, rewrites the size, format and mip fields, and
 * stores the new bytes.
 */
using System;
using AssetsTools.NET;
using UltrakillV1.Setup.Imaging;

namespace UltrakillV1.Setup.Unity
{
    /// <summary>
    /// Texture2D decoding/encoding: raw formats read directly, the S3TC block codes
    /// (DXT1/DXT5) decoded block by block. Output is the app's flipped RgbaImage
    /// (rows top-down, Unity's layout stored bottom-up).
    /// </summary>
    public static class TextureCodec
    {
        /// <summary>
        /// These values are compared against the texture's m_TextureFormat field, which
        /// Decode(field) reads.
        /// </summary>
        public const int Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7,
            DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, R8 = 63;

        /// <summary>
        /// Lists exactly the cases the Decode switch handles, so Decode(field) can reject a texture
        /// before reading its bytes.
        /// </summary>
        public static bool CanDecode(int format)
        {
            switch (format)
            {
                case Alpha8: case ARGB4444: case RGB24: case RGBA32: case ARGB32: case RGB565:
                case DXT1: case DXT5: case RGBA4444: case BGRA32: case R8:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads only the first width*height pixels, or the blocks that cover them, so any further
        /// mip data after them is ignored; data must be at least that long.
        /// </summary>
        public static RgbaImage Decode(int format, int width, int height, byte[] data)
        {
            var image = new RgbaImage(width, height);
            var p = image.Pixels;
            int n = width * height;
            switch (format)
            {
                case Alpha8:
                    // Alpha8 becomes white with the byte as its alpha.
                    for (int i = 0; i < n; i++) Set(p, i, 1f, 1f, 1f, data[i] / 255f);
                    break;
                case R8:
                    // R8 goes into red only, with green and blue at zero and full opacity.
                    for (int i = 0; i < n; i++) Set(p, i, data[i] / 255f, 0f, 0f, 1f);
                    break;
                case RGB24:
                    for (int i = 0; i < n; i++)
                        Set(p, i, data[i * 3] / 255f, data[i * 3 + 1] / 255f, data[i * 3 + 2] / 255f, 1f);
                    break;
                case RGBA32:
                    // The byte order already matches the float layout, so each byte is copied
                    // straight into the matching float.
                    for (int i = 0; i < n * 4; i++) p[i] = data[i] / 255f;
                    break;
                case ARGB32:
                    for (int i = 0; i < n; i++)
                        Set(p, i, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f, data[i * 4] / 255f);
                    break;
                case BGRA32:
                    for (int i = 0; i < n; i++)
                        Set(p, i, data[i * 4 + 2] / 255f, data[i * 4 + 1] / 255f, data[i * 4] / 255f, data[i * 4 + 3] / 255f);
                    break;
                case RGB565:
                    for (int i = 0; i < n; i++)
                    {
                        // The two bytes are read little-endian. For bytes 0x00 and 0xF8, v is
                        // 0xF800, which gives red 31/31 = 1, green 0 and blue 0.
                        int v = data[i * 2] | (data[i * 2 + 1] << 8);
                        Set(p, i, ((v >> 11) & 0x1F) / 31f, ((v >> 5) & 0x3F) / 63f, (v & 0x1F) / 31f, 1f);
                    }
                    break;
                case ARGB4444:
                case RGBA4444:
                    for (int i = 0; i < n; i++)
                    {
                        int v = data[i * 2] | (data[i * 2 + 1] << 8);
                        // Nibbles are taken from the top down. For v = 0xF00F the values are a =
                        // 1, r = 0, g = 0 and b = 1.
                        float a = ((v >> 12) & 0xF) / 15f, r = ((v >> 8) & 0xF) / 15f,
                              g = ((v >> 4) & 0xF) / 15f, b = (v & 0xF) / 15f;
                        // ARGB4444 uses the nibbles as named, while RGBA4444 puts the top nibble
                        // into red and the lowest into alpha.
                        if (format == ARGB4444) Set(p, i, r, g, b, a);
                        else Set(p, i, a, r, g, b);
                    }
                    break;
                case DXT1:
                case DXT5:
                    DecodeBlocks(format, width, height, data, p);
                    break;
                default:
                    throw new NotSupportedException("Texture format " + format);
            }
            // Rows are decoded in stored order, and this one flip makes the output top-down.
            return image.FlipVertical();
        }

        private static void Set(float[] p, int i, float r, float g, float b, float a)
        {
            p[i * 4] = r; p[i * 4 + 1] = g; p[i * 4 + 2] = b; p[i * 4 + 3] = a;
        }

        private static void DecodeBlocks(int format, int width, int height, byte[] data, float[] p)
        {
            // A DXT1 block is 8 colour bytes for 4x4 texels, and a DXT5 block puts 8 alpha bytes
            // in front of them.
            int blockSize = format == DXT1 ? 8 : 16;
            // The block counts round up. A width of 10 gives 3 blocks, and the last one covers two
            // padding columns.
            int blocksX = (width + 3) / 4, blocksY = (height + 3) / 4;
            var colors = new float[4, 4];
            var alphas = new float[8];
            for (int by = 0; by < blocksY; by++)
            for (int bx = 0; bx < blocksX; bx++)
            {
                // Blocks are stored row by row, and c0 points at the colour half, which sits 8
                // bytes later in DXT5.
                int o = (by * blocksX + bx) * blockSize, c0 = o;
                ulong alphaBits = 0;
                if (format == DXT5)
                {
                    float a0 = data[o] / 255f, a1 = data[o + 1] / 255f;
                    alphas[0] = a0; alphas[1] = a1;
                    // When a0 > a1 there are eight alpha levels. With a0 = 1 and a1 = 0, alphas[2]
                    // is 6/7 and alphas[7] is 1/7.
                    if (a0 > a1) for (int i = 1; i < 7; i++) alphas[i + 1] = ((7 - i) * a0 + i * a1) / 7f;
                    else
                    {
                        // Otherwise there are six levels: the two endpoints, four values between
                        // them, then fixed 0 and 1.
                        for (int i = 1; i < 5; i++) alphas[i + 1] = ((5 - i) * a0 + i * a1) / 5f;
                        alphas[6] = 0f; alphas[7] = 1f;
                    }
                    // The 48 bits hold sixteen 3-bit alpha indices, one for each texel.
                    for (int i = 0; i < 6; i++) alphaBits |= (ulong)data[o + 2 + i] << (8 * i);
                    c0 = o + 8;
                }
                int col0 = data[c0] | (data[c0 + 1] << 8), col1 = data[c0 + 2] | (data[c0 + 3] << 8);
                Rgb565(col0, colors, 0); Rgb565(col1, colors, 1);
                // In DXT1, col0 <= col1 selects three colours plus a transparent black, while DXT5
                // always uses four colours.
                bool fourColor = col0 > col1 || format == DXT5;
                for (int i = 0; i < 3; i++)
                {
                    if (fourColor) { colors[2, i] = (2 * colors[0, i] + colors[1, i]) / 3f;
                        colors[3, i] = (colors[0, i] + 2 * colors[1, i]) / 3f; }
                    else { colors[2, i] = (colors[0, i] + colors[1, i]) / 2f; colors[3, i] = 0f; }
                }
                colors[0, 3] = colors[1, 3] = colors[2, 3] = 1f;
                // Only index 3 in three-colour mode is transparent.
                colors[3, 3] = fourColor ? 1f : 0f;
                // The 32 bits hold sixteen 2-bit colour indices, and texel t = py*4 + px sits at
                // bits 2t.
                uint picks = (uint)(data[c0 + 4] | (data[c0 + 5] << 8) | (data[c0 + 6] << 16) | (data[c0 + 7] << 24));
                for (int py = 0; py < 4; py++)
                for (int px = 0; px < 4; px++)
                {
                    int x = bx * 4 + px, y = by * 4 + py;
                    // Padding texels in edge blocks fall outside the image and are skipped.
                    if (x >= width || y >= height) continue;
                    int t = py * 4 + px;
                    int ci = (int)((picks >> (2 * t)) & 3);
                    int i = (y * width + x) * 4;
                    p[i] = colors[ci, 0]; p[i + 1] = colors[ci, 1]; p[i + 2] = colors[ci, 2];
                    // DXT5 takes alpha from its separate 3-bit index, and DXT1 takes it from the
                    // chosen colour.
                    p[i + 3] = format == DXT5 ? alphas[(int)((alphaBits >> (3 * t)) & 7)] : colors[ci, 3];
                }
            }
        }

        private static void Rgb565(int v, float[,] colors, int index)
        {
            colors[index, 0] = ((v >> 11) & 0x1F) / 31f;
            colors[index, 1] = ((v >> 5) & 0x3F) / 63f;
            colors[index, 2] = (v & 0x1F) / 31f;
        }

        public static RgbaImage Decode(AssetTypeValueField texture)
        {
            int format = texture["m_TextureFormat"].AsInt;
            if (!CanDecode(format))
                throw new NotSupportedException(string.Format(
                    "Texture {0}: format {1} not supported", texture["m_Name"].AsString, format));
            return Decode(format, texture["m_Width"].AsInt, texture["m_Height"].AsInt,
                FieldCopier.ReadBytes(texture["image data"]));
        }

        /// <summary>Rewrites a Texture2D's pixels as a single uncompressed mip.</summary>
        public static void Write(AssetTypeValueField texture, RgbaImage image, bool withAlpha = true)
        {
            // The rows are flipped back to the stored bottom-up order before packing.
            var flipped = image.FlipVertical();
            int n = image.Width * image.Height;
            byte[] bytes;
            if (withAlpha) bytes = flipped.ToRgba32();
            else
            {
                // Without alpha the image is packed as RGB24 at three bytes per pixel, and alpha
                // is dropped.
                bytes = new byte[n * 3];
                for (int i = 0; i < n; i++)
                {
                    bytes[i * 3] = RgbaImage.ToByte(flipped.Pixels[i * 4]);
                    bytes[i * 3 + 1] = RgbaImage.ToByte(flipped.Pixels[i * 4 + 1]);
                    bytes[i * 3 + 2] = RgbaImage.ToByte(flipped.Pixels[i * 4 + 2]);
                }
            }
            texture["m_Width"].AsInt = image.Width;
            texture["m_Height"].AsInt = image.Height;
            // The complete size is the length of the single level written here.
            texture["m_CompleteImageSize"].AsUInt = (uint)bytes.Length;
            texture["m_TextureFormat"].AsInt = withAlpha ? RGBA32 : RGB24;
            // The counts are set to one so they match the single level being written.
            texture["m_MipCount"].AsInt = 1;
            // These fields are set only where the texture's type tree has them, and dummy fields
            // are left alone.
            if (!texture["m_ImageCount"].IsDummy) texture["m_ImageCount"].AsInt = 1;
            if (!texture["m_MipsStripped"].IsDummy) texture["m_MipsStripped"].AsInt = 0;
            FieldCopier.WriteBytes(texture["image data"], bytes);
            CopyRules.ClearStream(texture);
        }
    }
}
