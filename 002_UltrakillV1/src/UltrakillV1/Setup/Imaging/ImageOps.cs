using System;

namespace UltrakillV1.Setup.Imaging
{
    /// <summary>
    /// The image operations of the skill icon and portrait steps. Boxes are left, top, right,
    /// bottom with exclusive right and bottom, rows counted from the top.
    /// </summary>
    public static class ImageOps
    {
        /// <summary>Parts of the box outside the image come out transparent.</summary>
        public static RgbaImage Crop(RgbaImage img, int left, int top, int right, int bottom)
        {
            var c = new RgbaImage(right - left, bottom - top);
            for (int y = Math.Max(top, 0); y < Math.Min(bottom, img.Height); y++)
            for (int x = Math.Max(left, 0); x < Math.Min(right, img.Width); x++)
                Array.Copy(img.Pixels, img.Index(x, y), c.Pixels, c.Index(x - left, y - top), 4);
            return c;
        }

        public static Mask Crop(Mask m, int left, int top, int right, int bottom)
        {
            var c = new Mask(right - left, bottom - top);
            for (int y = Math.Max(top, 0); y < Math.Min(bottom, m.Height); y++)
            for (int x = Math.Max(left, 0); x < Math.Min(right, m.Width); x++)
                c[x - left, y - top] = m[x, y];
            return c;
        }

        /// <summary>
        /// Turns the mask counter-clockwise by the angle, bilinear, on a canvas grown to hold all
        /// of it.
        /// </summary>
        public static Mask Rotate(Mask m, double degrees)
        {
            double a = degrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            int w = (int)Math.Ceiling(Math.Abs(m.Width * cos) + Math.Abs(m.Height * sin) - 1e-9);
            int h = (int)Math.Ceiling(Math.Abs(m.Width * sin) + Math.Abs(m.Height * cos) - 1e-9);
            var r = new Mask(w, h);
            for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                // Each output pixel centre is turned back into the source (rows run downwards).
                double dx = x + 0.5 - w / 2.0, dy = y + 0.5 - h / 2.0;
                double sx = dx * cos - dy * sin + m.Width / 2.0 - 0.5, sy = dx * sin + dy * cos + m.Height / 2.0 - 0.5;
                int x0 = (int)Math.Floor(sx), y0 = (int)Math.Floor(sy);
                double tx = sx - x0, ty = sy - y0, v = 0;
                for (int j = 0; j < 2; j++)
                for (int i = 0; i < 2; i++)
                    if (x0 + i >= 0 && x0 + i < m.Width && y0 + j >= 0 && y0 + j < m.Height)
                        v += m[x0 + i, y0 + j] * (i == 0 ? 1 - tx : tx) * (j == 0 ? 1 - ty : ty);
                r[x, y] = (float)v;
            }
            return r;
        }

        /// <summary>
        /// The box of the non-zero values, as (left, first row, right, last row + 1); null when
        /// the mask is empty.
        /// </summary>
        public static (int Left, int Top, int Right, int Bottom)? BoundingBox(Mask m)
        {
            int left = m.Width, top = m.Height, right = -1, bottom = -1;
            for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                if (m[x, y] > 0)
                {
                    left = Math.Min(left, x); right = Math.Max(right, x);
                    top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                }
            if (right < 0) return null;
            return (left, top, right + 1, bottom + 1);
        }

        public static Mask Resize(Mask m, int w, int h)
        {
            var r = new Mask(w, h);
            Array.Copy(Resample(m.Values, m.Width, m.Height, 1, w, h), r.Values, w * h);
            return r;
        }

        /// <summary>Colours are weighted by alpha, so transparent pixels do not bleed into edges.</summary>
        public static RgbaImage Resize(RgbaImage img, int w, int h)
        {
            var p = (float[])img.Pixels.Clone();
            for (int i = 0; i < p.Length; i += 4) { p[i] *= p[i + 3]; p[i + 1] *= p[i + 3]; p[i + 2] *= p[i + 3]; }
            var r = new RgbaImage(w, h);
            Array.Copy(Resample(p, img.Width, img.Height, 4, w, h), r.Pixels, w * h * 4);
            for (int i = 0; i < r.Pixels.Length; i += 4)
                if (r.Pixels[i + 3] > 0) { r.Pixels[i] /= r.Pixels[i + 3]; r.Pixels[i + 1] /= r.Pixels[i + 3]; r.Pixels[i + 2] /= r.Pixels[i + 3]; }
            return r;
        }

        /// <summary>
        /// Separable triangle filter, widened by the scale when shrinking so every source pixel
        /// counts.
        /// </summary>
        private static float[] Resample(float[] src, int w, int h, int channels, int nw, int nh)
        {
            var rows = new float[nw * h * channels];
            for (int y = 0; y < h; y++) Pass(src, y * w * channels, channels, w, rows, y * nw * channels, channels, nw, channels);
            var result = new float[nw * nh * channels];
            for (int x = 0; x < nw; x++) Pass(rows, x * channels, nw * channels, h, result, x * channels, nw * channels, nh, channels);
            return result;
        }

        // One line of n values, step apart in src, resampled to nn values, dstStep apart in dst.
        private static void Pass(float[] src, int start, int step, int n, float[] dst, int dstStart, int dstStep, int nn, int channels)
        {
            double scale = (double)n / nn, support = Math.Max(1, scale);
            var sum = new double[channels];
            for (int i = 0; i < nn; i++)
            {
                double centre = (i + 0.5) * scale, total = 0;
                Array.Clear(sum, 0, channels);
                int lo = Math.Max(0, (int)Math.Floor(centre - support)), hi = Math.Min(n - 1, (int)Math.Ceiling(centre + support));
                for (int j = lo; j <= hi; j++)
                {
                    double weight = Math.Max(0, 1 - Math.Abs(j + 0.5 - centre) / support);
                    total += weight;
                    for (int c = 0; c < channels; c++) sum[c] += src[start + j * step + c] * weight;
                }
                for (int c = 0; c < channels; c++) dst[dstStart + i * dstStep + c] = (float)(total > 0 ? sum[c] / total : 0);
            }
        }

        /// <summary>
        /// Gaussian blur with the radius as its standard deviation; the edge values carry on past
        /// the border. The mask keeps its size.
        /// </summary>
        public static Mask GaussianBlur(Mask m, double radius)
        {
            int reach = (int)Math.Ceiling(radius * 3);
            var kernel = new double[reach * 2 + 1];
            double total = 0;
            for (int i = -reach; i <= reach; i++) total += kernel[i + reach] = Math.Exp(-i * i / (2 * radius * radius));
            var rows = new Mask(m.Width, m.Height);
            var r = new Mask(m.Width, m.Height);
            for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
            {
                double v = 0;
                for (int i = -reach; i <= reach; i++) v += m[Math.Max(0, Math.Min(m.Width - 1, x + i)), y] * kernel[i + reach];
                rows[x, y] = (float)(v / total);
            }
            for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
            {
                double v = 0;
                for (int i = -reach; i <= reach; i++) v += rows[x, Math.Max(0, Math.Min(m.Height - 1, y + i))] * kernel[i + reach];
                r[x, y] = (float)(v / total);
            }
            return r;
        }

        /// <summary>Each value becomes the largest in the size x size square around it (a dilation).</summary>
        public static Mask MaxFilter(Mask m, int size)
        {
            int lo = -(size / 2), hi = size - 1 - size / 2;
            var rows = new Mask(m.Width, m.Height);
            var r = new Mask(m.Width, m.Height);
            for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                for (int i = Math.Max(0, x + lo); i <= Math.Min(m.Width - 1, x + hi); i++) rows[x, y] = Math.Max(rows[x, y], m[i, y]);
            for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                for (int i = Math.Max(0, y + lo); i <= Math.Min(m.Height - 1, y + hi); i++) r[x, y] = Math.Max(r[x, y], rows[x, i]);
            return r;
        }

        /// <summary>A flat colour (0..1) whose alpha is the mask times alpha (0..255).</summary>
        public static RgbaImage Tinted(Mask m, float r, float g, float b, float alpha)
        {
            var image = new RgbaImage(m.Width, m.Height);
            for (int i = 0; i < m.Values.Length; i++)
            {
                image.Pixels[i * 4] = r; image.Pixels[i * 4 + 1] = g; image.Pixels[i * 4 + 2] = b;
                image.Pixels[i * 4 + 3] = m.Values[i] * alpha / 255f;
            }
            return image;
        }

        /// <summary>Draws src over dst in place with its top-left corner at (x, y), clipped to dst.</summary>
        public static void AlphaComposite(RgbaImage dst, RgbaImage src, int x, int y)
        {
            for (int sy = Math.Max(0, -y); sy < src.Height && sy + y < dst.Height; sy++)
            for (int sx = Math.Max(0, -x); sx < src.Width && sx + x < dst.Width; sx++)
            {
                int s = src.Index(sx, sy), d = dst.Index(sx + x, sy + y);
                float sa = src.Pixels[s + 3], da = dst.Pixels[d + 3] * (1 - sa), outA = sa + da;
                for (int c = 0; c < 3; c++)
                    dst.Pixels[d + c] = outA > 0 ? (src.Pixels[s + c] * sa + dst.Pixels[d + c] * da) / outA : 0;
                dst.Pixels[d + 3] = outA;
            }
        }
    }
}
