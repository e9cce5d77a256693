/*
 * Holds an image as float RGBA values from 0 to 1 and makes copies, solid fills and vertical flips
 * of it. The pixels can be written out as 8-bit RGBA bytes, and an 8-bit PNG can be decoded into
 * one. ImageOps reads and writes Pixels through Index to crop, resize and composite these images.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UltrakillV1.Setup.Imaging
{
    /// <summary>RGBA image, floats 0..1, four per pixel, row-major with rows top-down.</summary>
    public sealed class RgbaImage
    {
        public readonly int Width, Height;
        public readonly float[] Pixels;
        /// <summary>
        /// Pixels always holds width × height × 4 floats, all starting at 0, so a new image is
        /// transparent black.
        /// </summary>
        public RgbaImage(int width, int height) { Width = width; Height = height; Pixels = new float[width * height * 4]; }

        /// <summary>
        /// For a width of 10, pixel (3, 2) starts at (2 × 10 + 3) × 4 = 92: red at 92, alpha at 95.
        /// Coordinates are not range-checked.
        /// </summary>
        public int Index(int x, int y) => (y * Width + x) * 4;

        public RgbaImage Clone()
        {
            var c = new RgbaImage(Width, Height);
            Array.Copy(Pixels, c.Pixels, Pixels.Length);
            return c;
        }

        public static RgbaImage Solid(int w, int h, float r, float g, float b, float a)
        {
            var image = new RgbaImage(w, h);
            for (int i = 0; i < image.Pixels.Length; i += 4)
            {
                image.Pixels[i] = r; image.Pixels[i + 1] = g; image.Pixels[i + 2] = b; image.Pixels[i + 3] = a;
            }
            return image;
        }

        /// <summary>A new image with the rows in reverse order; this one is left as it is.</summary>
        public RgbaImage FlipVertical()
        {
            var f = new RgbaImage(Width, Height);
            int row = Width * 4;
            // Whole rows are copied at once; with a height of 4, row 0 lands in row 3 and row 3 in
            // row 0.
            for (int y = 0; y < Height; y++) Array.Copy(Pixels, y * row, f.Pixels, (Height - 1 - y) * row, row);
            return f;
        }

        public byte[] ToRgba32()
        {
            var bytes = new byte[Pixels.Length];
            // Bytes keep the float order: R, G, B, A per pixel, rows top-down.
            for (int i = 0; i < bytes.Length; i++) bytes[i] = ToByte(Pixels[i]);
            return bytes;
        }

        // Clamped and rounded: 1.0 gives 255 and 0.5 gives 128.
        public static byte ToByte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Reads an 8-bit, non-interlaced PNG: gray, RGB, palette, gray with alpha or RGBA.
        /// </summary>
        public static RgbaImage ReadPng(byte[] png)
        {
            // PNG stores its integers big-endian, so the four bytes are joined most significant
            // first.
            int Be(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            int width = 0, height = 0, type = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            // Chunks after the 8-byte signature: length, type, data, CRC (not checked).
            for (int pos = 8; pos + 8 <= png.Length;)
            {
                int length = Be(pos);
                string chunk = System.Text.Encoding.ASCII.GetString(png, pos + 4, 4);
                int at = pos + 8;
                if (chunk == "IHDR")
                {
                    // The colour type is byte 9 of IHDR; only bit depth 8 and no interlace are
                    // accepted.
                    width = Be(at); height = Be(at + 4); type = png[at + 9];
                    if (png[at + 8] != 8 || png[at + 12] != 0) throw new NotSupportedException("PNG bit depth " + png[at + 8] + ", interlace " + png[at + 12]);
                }
                else if (chunk == "PLTE") { palette = new byte[length]; Array.Copy(png, at, palette, 0, length); }
                else if (chunk == "tRNS") { alpha = new byte[length]; Array.Copy(png, at, alpha, 0, length); }
                else if (chunk == "IDAT") idat.Write(png, at, length);
                else if (chunk == "IEND") break;
                // Moves past the chunk data and its 4-byte CRC to the next chunk.
                pos = at + length + 4;
            }
            // A palette image has one index byte per pixel, like gray.
            int channels = type == 0 || type == 3 ? 1 : type == 4 ? 2 : type == 2 ? 3 : type == 6 ? 4 : throw new NotSupportedException("PNG color type " + type);
            int stride = width * channels;
            // Each row is led by one filter-type byte, hence stride + 1 per row.
            var raw = new byte[(stride + 1) * height];
            // The zlib stream's 2-byte header is skipped so DeflateStream reads the deflate data.
            idat.Position = 2;
            // Read is repeated until the buffer is full or the stream ends; data that ends early
            // leaves the remaining bytes 0.
            using (var inflate = new DeflateStream(idat, CompressionMode.Decompress))
                for (int read = 0, r; read < raw.Length && (r = inflate.Read(raw, read, raw.Length - read)) > 0;) read += r;

            var image = new RgbaImage(width, height);
            var line = new byte[stride];
            var prev = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                for (int x = 0; x < stride; x++)
                {
                    // a is the same channel one pixel left, b the byte above, c the one
                    // above-left; prev starts as zeros, so the first row sees 0 above.
                    int a = x >= channels ? line[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
                    // Paeth: with a = 10, b = 20 and c = 5, p = 25, giving pa = 15, pb = 5 and pc
                    // = 20, so b is chosen.
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    // The byte cast wraps the sum modulo 256, which the filters rely on.
                    line[x] = (byte)(raw[y * (stride + 1) + 1 + x] + predictor);
                }
                for (int x = 0; x < width; x++)
                {
                    int s = x * channels, o = image.Index(x, y);
                    byte r, g, bl, al = 255;
                    if (type == 3)
                    {
                        int e = line[s];
                        r = palette[e * 3]; g = palette[e * 3 + 1]; bl = palette[e * 3 + 2];
                        // Indices past the end of the tRNS table stay opaque at 255.
                        if (alpha != null && e < alpha.Length) al = alpha[e];
                    }
                    else if (channels <= 2) { r = g = bl = line[s]; if (channels == 2) al = line[s + 1]; }
                    else { r = line[s]; g = line[s + 1]; bl = line[s + 2]; if (channels == 4) al = line[s + 3]; }
                    image.Pixels[o] = r / 255f; image.Pixels[o + 1] = g / 255f; image.Pixels[o + 2] = bl / 255f; image.Pixels[o + 3] = al / 255f;
                }
                // Swapping the buffers makes the row just decoded the row above the next one, with
                // no new allocation.
                var t = prev; prev = line; line = t;
            }
            return image;
        }
    }
}
