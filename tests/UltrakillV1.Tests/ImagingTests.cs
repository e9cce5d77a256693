/*
 * Builds a tiny PNG by hand and checks that RgbaImage.ReadPng undoes its row filters. It then runs
 * ImageOps bounds, max filtering, cropping, tinting and compositing on small masks and images
 * whose expected pixels can be worked out by hand. Png also serves SetupMaker as the recipe's
 * under.png layer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UltrakillV1.Setup.Imaging;
using Xunit;

namespace UltrakillV1.Tests
{
    public class ImagingTests
    {
        // A 2x2 RGBA PNG: row 0 stored with the Sub filter, row 1 with Paeth.
        internal static byte[] Png()
        {
            // Each row is one filter-type byte followed by two RGBA pixels, and its bytes only
            // make sense once the reader adds back the left, above and upper-left neighbours.
            byte[] rows =
            {
                1, 255, 0, 0, 255, 1, 255, 0, 128,
                4, 0, 0, 255, 64, 255, 255, 255, 127
            };
            var zlib = new MemoryStream();
            // Disposing the ZLibStream finishes the compressed stream, and leaveOpen keeps the
            // MemoryStream readable for ToArray.
            using (var z = new ZLibStream(zlib, CompressionLevel.Optimal, true)) z.Write(rows);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                // The chunk length is a four-byte big-endian count. The four CRC bytes after the
                // data are left zero, which ReadPng has to accept for this test to pass.
                png.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
                png.Write(System.Text.Encoding.ASCII.GetBytes(type));
                png.Write(data);
                png.Write(new byte[4]);
            }
            Chunk("IHDR", new byte[] { 0, 0, 0, 2, 0, 0, 0, 2, 8, 6, 0, 0, 0 });
            Chunk("IDAT", zlib.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        [Fact]
        public void ReadsPngPixels()
        {
            RgbaImage image = RgbaImage.ReadPng(Png());
            // Worked alphas: the Sub row's second pixel gives 255 + 128 = 383, which wraps to 127.
            // For the last pixel the Paeth estimate is 63 + 127 - 255 = -65, nearest to left (63),
            // so 127 + 63 = 190.
            Assert.Equal((2, 2), (image.Width, image.Height));
            // Sub adds the left pixel (wrapping at 256); Paeth adds, per channel, whichever of left,
            // above and upper-left is nearest to left + above - upper-left.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 255, 0, 127, 255, 0, 255, 63, 255, 254, 254, 190 }, image.ToRgba32());
        }

        [Fact]
        public void CropsBoundsDilatesAndComposites()
        {
            var mask = new Mask(9, 9);
            mask[5, 3] = 1;
            Assert.Null(ImageOps.BoundingBox(new Mask(4, 4)));
            // Bounds are (left, top, right, bottom) with exclusive ends, so the single set cell at
            // (5, 3) gives (5, 3, 6, 4), and a mask with nothing set gives null.
            Assert.Equal((5, 3, 6, 4), ImageOps.BoundingBox(mask));

            var grown = ImageOps.MaxFilter(mask, 7);
            // A window of 7 reaches 3 cells each way, so x runs 2..8 and y runs 0..6 (3 - 3 lands
            // exactly on the top edge), giving 49 cells.
            Assert.Equal((2, 0, 9, 7), ImageOps.BoundingBox(grown));
            Assert.Equal(49, grown.Values.Count(v => v == 1));

            var cut = ImageOps.Crop(grown, 2, 0, 9, 7);
            Assert.Equal((7, 7), (cut.Width, cut.Height));
            Assert.All(cut.Values, v => Assert.Equal(1f, v));
            var image = RgbaImage.Solid(4, 4, 1, 0, 0, 1);
            image.Pixels[image.Index(2, 1) + 1] = 1;
            var part = ImageOps.Crop(image, 2, 1, 5, 3);
            Assert.Equal((3, 2), (part.Width, part.Height));
            Assert.Equal(new[] { 1f, 1, 0, 1 }, part.Pixels.Take(4));
            // Column 2 of the crop maps to x = 4, past the 4-wide image, so it comes out
            // transparent.
            Assert.Equal(0, part.Pixels[part.Index(2, 0) + 3]);

            var canvas = RgbaImage.Solid(3, 3, 0, 0, 1, 0.5f);
            var stamp = new Mask(2, 2);
            stamp[0, 0] = 1;
            stamp[1, 1] = 0.5f;
            var white = ImageOps.Tinted(stamp, 1, 1, 1, 255);
            Assert.Equal(new[] { 0f, 0, 0, 0.8f }, ImageOps.Tinted(stamp, 0, 0, 0, 204).Pixels.Take(4));
            // Placed at (2, 1), only the stamp's left column lands on the canvas.
            ImageOps.AlphaComposite(canvas, white, 2, 1);
            Assert.Equal(new[] { 1f, 1, 1, 1 }, canvas.Pixels.Skip(canvas.Index(2, 1)).Take(4));
            Assert.Equal(new[] { 0f, 0, 1, 0.5f }, canvas.Pixels.Skip(canvas.Index(2, 2)).Take(4));
            ImageOps.AlphaComposite(canvas, white, 0, 0);
            // Half white over half blue: alpha 0.75, two parts white to one part blue.
            float[] over = canvas.Pixels.Skip(canvas.Index(1, 1)).Take(4).ToArray();
            // Worked over: alpha is 0.5 + 0.5 * (1 - 0.5) = 0.75, and red is (1 * 0.5 + 0 * 0.25)
            // / 0.75 = 2/3.
            Assert.Equal(new[] { 2 / 3f, 2 / 3f, 1f, 0.75f }, over, (a, b) => Math.Abs(a - b) < 1e-6);
        }
    }
}
