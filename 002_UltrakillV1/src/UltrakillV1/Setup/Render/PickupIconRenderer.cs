/*
 * A software rasterizer draws Unity mesh data into a Size x Size float RGBA image with a depth
 * buffer and simple per-pixel lighting. RenderModel places a fixed camera around the origin and
 * calls RenderDrawables. That method projects every vertex of each drawable, resolves a Shading
 * per submesh through ShadingOf, culls back faces, and passes each triangle to Rasterize.
 * Rasterize interpolates perspective-correctly and samples textures bilinearly through Sample.
 * Decoded textures are cached per instance in _textures. Compose then puts the model over a solid
 * background colour and adds a radial disc to the alpha. The public lighting fields must be set
 * before rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssetsTools.NET;
using UltrakillV1.Setup.Imaging;
using UltrakillV1.Setup.Unity;

namespace UltrakillV1.Setup.Render
{
    public sealed class PickupIconRenderer
    {
        /// <summary>
        /// Used as the output size, the depth buffer size and the projection scale. Compose also
        /// assumes 256 through its literal 255.
        /// </summary>
        public const int Size = 256;
        /// <summary>
        /// Extent of the model in world units that RenderModel frames inside the field of view.
        /// </summary>
        private const double ModelSize = 1.6;
        private const double Fov = 30;

        private readonly SceneReader _scene;
        /// <summary>
        /// Keyed by texture path id. Failed or unsupported decodes are stored as null, so they are
        /// not attempted again.
        /// </summary>
        private readonly Dictionary<long, RgbaImage> _textures = new Dictionary<long, RgbaImage>();

        /// <summary>
        /// Selects which screen-space winding counts as front-facing; RenderDrawables combines it
        /// with each drawable's mirror flag when culling.
        /// </summary>
        public bool CounterClockwiseFront;
        public double Ambient = 0.3;
        public double Light = 0.9;
        public double Specular = 0.25;
        /// <summary>
        /// Ambient term for the blue channel only. With the defaults, unlit areas get 0.33 blue
        /// against 0.3 red and green.
        /// </summary>
        public double AmbientBlue = 0.33;
        /// <summary>
        /// Case-insensitive prefixes of material names; a submesh whose material name starts with
        /// any of them is not drawn. The empty default skips nothing.
        /// </summary>
        public string[] SkipMaterials = new string[0];

        public PickupIconRenderer(SceneReader scene) { this._scene = scene; }

        public RgbaImage Render(long rootGameObject, float r, float g, float b)
        {
            return Compose(RenderModel(rootGameObject), r, g, b);
        }

        /// <summary>
        /// Expects gun to be Size x Size with alpha in [0,1]. Each colour channel is blended from
        /// the background (r,g,b) toward the model colour by the model alpha, so fully transparent
        /// pixels take the background colour. The output alpha is the larger of the model alpha and
        /// a disc that falls from 0.55 at the centre to 0 at radius Size/2. A pixel 64 px from the
        /// centre has normalized = 0.5, so its disc alpha is 0.275.
        /// </summary>
        public static RgbaImage Compose(RgbaImage gun, float r, float g, float b)
        {
            var icon = new RgbaImage(Size, Size);
            var center = Size / 2f;
            for (var y = 0; y < Size; y++)
            for (var x = 0; x < Size; x++)
            {
                var dx = x - center;
                var dy = y - center;
                var normalized = (float)Math.Sqrt(dx * dx + dy * dy) / center;
                var disc = Math.Max(0, Math.Min(1, 1 - normalized)) * 0.55f;
                // Input and output are both addressed at row 255 - y, so every model pixel keeps
                // its own row; only the disc, which is symmetric, depends on y.
                var sy = 255 - y;
                var index = gun.Index(x, sy);
                var alpha = gun.Pixels[index + 3];
                var outIndex = icon.Index(x, sy);
                icon.Pixels[outIndex] = r + (gun.Pixels[index] - r) * alpha;
                icon.Pixels[outIndex + 1] = g + (gun.Pixels[index + 1] - g) * alpha;
                icon.Pixels[outIndex + 2] = b + (gun.Pixels[index + 2] - b) * alpha;
                icon.Pixels[outIndex + 3] = Math.Max(alpha, disc);
            }

            return icon;
        }

        public RgbaImage RenderModel(long rootGameObject)
        {
            // The camera sits along this fixed direction. The distance fits ModelSize into the
            // field of view with 15% margin: 1.6 / (2·tan 15°) ≈ 2.99, times 1.15 ≈ 3.43 units.
            var desired = Normalize(-0.85, 0.35, -0.6);
            var distance = ModelSize / (2 * Math.Tan(Fov * Math.PI / 360)) * 1.15;
            var eye = (desired.x * distance, desired.y * distance, desired.z * distance);
            // Reverses the view direction and tilts it by -0.5 in y. RenderDrawables negates this
            // value again, so the effective light comes from above and in front of the camera
            // side.
            var lightToEye = Normalize(-desired.x, -desired.y - 0.5, -desired.z);
            return RenderDrawables(_scene.Drawables(rootGameObject), eye, (0, 0, 0), Fov, lightToEye);
        }

        /// <summary>
        /// The depth buffer holds the view-space distance along forward and starts at MaxValue, so
        /// the first fragment at a pixel always passes. The camera basis is right = worldUp ×
        /// forward and up = forward × right, so forward must not be parallel to (0,1,0); otherwise
        /// right normalizes to the zero vector.
        /// </summary>
        public RgbaImage RenderDrawables(IEnumerable<SceneReader.Drawable> drawables, (double x,double y,double z) eye, (double x,double y,double z) target, double fov, (double x,double y,double z) lightForward)
        {
            var image = new RgbaImage(Size, Size);
            var depth = new double[Size * Size];
            for (var i = 0; i < depth.Length; i++) depth[i] = double.MaxValue;

            var forward = Normalize(target.x - eye.x, target.y - eye.y, target.z - eye.z);
            var right = Normalize(Cross((0, 1, 0), forward));
            var up = Cross(forward, right);

            lightForward = Normalize(lightForward);
            var toLight = (-lightForward.x, -lightForward.y, -lightForward.z);
            // Focal length in units of half the image. With fov 30, focal ≈ 3.73, and a point at
            // the edge of the half-angle projects to x = 0 or x = Size.
            var focal = 1 / Math.Tan(fov * 0.5 * Math.PI / 180);

            foreach (var drawable in drawables)
            {
                var vertexData = new MeshVertexData(drawable.Mesh["m_VertexData"]);
                var count = vertexData.VertexCount;
                // Drawables with no position channel or with vertex data shorter than required are
                // skipped entirely.
                if (!vertexData.Has(MeshVertexData.Position) || vertexData.Data.Length < vertexData.RequiredSize) continue;

                // Screen x/y, view depth, world normal and UV per vertex. Normals and UVs stay 0
                // when the mesh lacks them, so missing normals give zero incidence (ambient only)
                // and missing UVs sample the texture at its offset.
                var sx = new double[count];
                var sy = new double[count];
                var sz = new double[count];
                var nx = new double[count];
                var ny = new double[count];
                var nz = new double[count];
                var u = new double[count];
                var v = new double[count];

                // A negative determinant means the world transform mirrors geometry, which
                // reverses the screen winding; the culling test below inverts for such drawables.
                var flipWinding = drawable.World.Determinant3() < 0;
                for (var i = 0; i < count; i++)
                {
                    var world = drawable.World.Point(vertexData.Get(MeshVertexData.Position, i, 0), vertexData.Get(MeshVertexData.Position, i, 1), vertexData.Get(MeshVertexData.Position, i, 2));
                    var dx = world.x - eye.x;
                    var dy = world.y - eye.y;
                    var dz = world.z - eye.z;
                    var viewX = Dot((dx, dy, dz), right);
                    var viewY = Dot((dx, dy, dz), up);
                    var viewZ = Dot((dx, dy, dz), forward);
                    sz[i] = viewZ;
                    sx[i] = viewX / viewZ * focal * 0.5 * Size + Size * 0.5;
                    // Screen y grows downward, so view-space up is subtracted from the centre.
                    sy[i] = Size * 0.5 - viewY / viewZ * focal * 0.5 * Size;
                    if (vertexData.Has(MeshVertexData.Normal))
                    {
                        // Normals use the linear part only and are renormalized afterwards,
                        // because scale changes their length.
                        var worldNormal = drawable.World.Vector(vertexData.Get(MeshVertexData.Normal, i, 0), vertexData.Get(MeshVertexData.Normal, i, 1), vertexData.Get(MeshVertexData.Normal, i, 2));
                        var normal = Normalize(worldNormal.x, worldNormal.y, worldNormal.z);
                        nx[i] = normal.x; ny[i] = normal.y; nz[i] = normal.z;
                    }
                    if (vertexData.Has(MeshVertexData.UV0)) { u[i] = vertexData.Get(MeshVertexData.UV0, i, 0); v[i] = vertexData.Get(MeshVertexData.UV0, i, 1); }
                }

                // The raw index buffer is read as bytes; format 1 means 32-bit indices and
                // anything else means 16-bit.
                var indices = FieldCopier.ReadBytes(drawable.Mesh["m_IndexBuffer"]);
                var wide = drawable.Mesh["m_IndexFormat"].AsInt == 1;
                var submeshes = drawable.Mesh["m_SubMeshes"]["Array"].Children;
                for (var sub = 0; sub < submeshes.Count; sub++)
                {
                    var submesh = submeshes[sub];
                    // Only topology 0 (Unity's triangle list) is drawn; lines, strips and points
                    // are skipped.
                    if (submesh["topology"].AsInt != 0) continue;
                    // Materials are matched to submeshes by position. Extra submeshes reuse the
                    // last material, and with no materials the shading falls back to untextured
                    // white.
                    var material = sub < drawable.Materials.Count ? drawable.Materials[sub] : drawable.Materials.Count > 0 ? drawable.Materials[drawable.Materials.Count - 1] : null;
                    var materialName = material == null ? "" : material["m_Name"].AsString;
                    if (Array.Exists(SkipMaterials, prefix => materialName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))) continue;
                    var shading = ShadingOf(material);
                    if (shading.Skip) continue;
                    // firstByte is a byte offset, so it is divided by the index width to get an
                    // index position.
                    var first = (int)submesh["firstByte"].AsUInt / (wide ? 4 : 2);
                    var indexCount = (int)submesh["indexCount"].AsUInt;
                    var baseVertex = (int)submesh["baseVertex"].AsUInt;
                    for (var t = 0; t + 2 < indexCount; t += 3)
                    {
                        var i0 = Index(indices, first + t, wide) + baseVertex;
                        var i1 = Index(indices, first + t + 1, wide) + baseVertex;
                        var i2 = Index(indices, first + t + 2, wide) + baseVertex;
                        // Triangles that reference vertices past the vertex count are dropped.
                        // Triangles with any vertex at view depth 0.01 or less are dropped whole
                        // rather than clipped.
                        if (i0 >= count || i1 >= count || i2 >= count) continue;
                        if (sz[i0] <= 0.01 || sz[i1] <= 0.01 || sz[i2] <= 0.01) continue;
                        // Twice the signed screen area. The cull keeps area > 0 when flipWinding
                        // equals CounterClockwiseFront, and keeps area <= 0 otherwise. Zero-area
                        // triangles that pass are rejected later by Rasterize.
                        var area = (sx[i1] - sx[i0]) * (sy[i2] - sy[i0]) - (sx[i2] - sx[i0]) * (sy[i1] - sy[i0]);
                        if ((area <= 0) != (flipWinding != CounterClockwiseFront)) continue;

                        Rasterize(image, depth, sx, sy, sz, nx, ny, nz, u, v, i0, i1, i2, shading, toLight);
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Defaults to untextured white with no emission and cutout disabled (Cutoff -1). Legacy
        /// particle shaders mark the submesh as skipped. Otherwise the method reads _MainTex with
        /// its scale and offset, and _Color. Emission colour and map are read only when the
        /// _EMISSION keyword is on. A cutoff is read only for shader names containing "Cutout",
        /// defaulting to 0.5 when the property is absent.
        /// </summary>
        private Shading ShadingOf(AssetTypeValueField material)
        {
            var shading = new Shading();
            if (material == null) return shading;
            var shaderName = _scene.ShaderName(material);
            if (shaderName.StartsWith("Legacy Shaders/Particles")) { shading.Skip = true; return shading; }

            var main = SceneReader.Property(material, "m_TexEnvs", "_MainTex");
            if (main != null)
            {
                shading.Texture = Texture(SceneReader.PathOf(main["m_Texture"]));
                shading.ScaleU = main["m_Scale"]["x"].AsFloat;
                shading.ScaleV = main["m_Scale"]["y"].AsFloat;
                shading.OffsetU = main["m_Offset"]["x"].AsFloat;
                shading.OffsetV = main["m_Offset"]["y"].AsFloat;
            }

            var color = SceneReader.Property(material, "m_Colors", "_Color");
            if (color != null)
            {
                shading.R = color["r"].AsFloat;
                shading.G = color["g"].AsFloat;
                shading.B = color["b"].AsFloat;
            }

            if (_scene.HasKeyword(material, "_EMISSION"))
            {
                var emission = SceneReader.Property(material, "m_Colors", "_EmissionColor");
                var map = SceneReader.Property(material, "m_TexEnvs", "_EmissionMap");
                if (emission != null) { shading.ER = emission["r"].AsFloat; shading.EG = emission["g"].AsFloat; shading.EB = emission["b"].AsFloat; }
                if (map != null) shading.Emission = Texture(SceneReader.PathOf(map["m_Texture"]));
            }

            if (shaderName.Contains("Cutout"))
            {
                var cutoff = SceneReader.Property(material, "m_Floats", "_Cutoff");
                shading.Cutoff = cutoff != null ? cutoff.AsFloat : 0.5;
            }

            return shading;
        }

        /// <summary>
        /// Path id 0 gives null. A texture that is missing, in a format TextureCodec cannot decode,
        /// or has empty image data yields null. NotSupportedException from decoding is swallowed
        /// and also cached as null; other exceptions propagate.
        /// </summary>
        private RgbaImage Texture(long pathId)
        {
            if (pathId == 0) return null;
            if (_textures.TryGetValue(pathId, out var cached)) return cached;
            RgbaImage decoded = null;
            try
            {
                var texture = _scene.Get(pathId);
                if (texture != null && TextureCodec.CanDecode(texture["m_TextureFormat"].AsInt) && FieldCopier.ReadBytes(texture["image data"]).Length != 0)
                    decoded = TextureCodec.Decode(texture);
            }
            catch (NotSupportedException) { }
            _textures[pathId] = decoded;
            return decoded;
        }

        /// <summary>
        /// Walks the triangle's bounding box, clamped to the image, and tests pixel centres against
        /// barycentric weights from edge functions divided by the signed area. Pixels with all
        /// weights &gt;= 0 are inside. Depth and attributes are perspective-correct: 1/z is
        /// interpolated linearly and each weight is rescaled by invZ_i/inverseZ. For w =
        /// (0.5,0.5,0) with z0 = 1 and z1 = 3: inverseZ ≈ 0.667, viewZ = 1.5, p0 = 0.75 and p1 =
        /// 0.25.
        /// </summary>
        private void Rasterize(RgbaImage image, double[] depth, double[] sx, double[] sy, double[] sz, double[] nx, double[] ny, double[] nz, double[] u, double[] v, int i0, int i1, int i2, Shading s, (double x, double y, double z) toLight)
        {
            var minX = Math.Max(0, (int)Math.Floor(Math.Min(sx[i0], Math.Min(sx[i1], sx[i2]))));
            var maxX = Math.Min(Size - 1, (int)Math.Ceiling(Math.Max(sx[i0], Math.Max(sx[i1], sx[i2]))));
            var minY = Math.Max(0, (int)Math.Floor(Math.Min(sy[i0], Math.Min(sy[i1], sy[i2]))));
            var maxY = Math.Min(Size - 1, (int)Math.Ceiling(Math.Max(sy[i0], Math.Max(sy[i1], sy[i2]))));
            var area = (sx[i1] - sx[i0]) * (sy[i2] - sy[i0]) - (sx[i2] - sx[i0]) * (sy[i1] - sy[i0]);
            // Near-zero area would divide by almost nothing in the weights, so degenerate
            // triangles produce no pixels.
            if (Math.Abs(area) < 1e-12) return;
            var invZ0 = 1 / sz[i0];
            var invZ1 = 1 / sz[i1];
            var invZ2 = 1 / sz[i2];
            for (var y = minY; y <= maxY; y++)
            for (var x = minX; x <= maxX; x++)
            {
                var px = x + 0.5;
                var py = y + 0.5;
                var w0 = ((sx[i1] - px) * (sy[i2] - py) - (sx[i2] - px) * (sy[i1] - py)) / area;
                var w1 = ((sx[i2] - px) * (sy[i0] - py) - (sx[i0] - px) * (sy[i2] - py)) / area;
                var w2 = 1 - w0 - w1;
                if (w0 < 0 || w1 < 0 || w2 < 0) continue;
                var inverseZ = w0 * invZ0 + w1 * invZ1 + w2 * invZ2;
                var viewZ = 1 / inverseZ;
                var index = y * Size + x;
                // The strict less-than test means that on equal depth the fragment drawn first
                // keeps the pixel.
                if (viewZ >= depth[index]) continue;
                var p0 = w0 * invZ0 / inverseZ;
                var p1 = w1 * invZ1 / inverseZ;
                var p2 = w2 * invZ2 / inverseZ;
                var texU = p0 * u[i0] + p1 * u[i1] + p2 * u[i2];
                var texV = p0 * v[i0] + p1 * v[i1] + p2 * v[i2];
                var br = s.R; var bg = s.G; var bb = s.B;
                var alpha = 1.0;
                if (s.Texture != null)
                {
                    Sample(s.Texture, texU * s.ScaleU + s.OffsetU, texV * s.ScaleV + s.OffsetV, out var tr, out var tg, out var tb, out var ta);
                    br *= tr; bg *= tg; bb *= tb; alpha = ta;
                }
                // Without a texture the alpha stays 1, so only textured fragments can be cut.
                // Cutoff -1 disables the test.
                if (s.Cutoff >= 0 && alpha < s.Cutoff) continue;

                var normal = Normalize(p0 * nx[i0] + p1 * nx[i1] + p2 * nx[i2], p0 * ny[i0] + p1 * ny[i1] + p2 * ny[i2], p0 * nz[i0] + p1 * nz[i1] + p2 * nz[i2]);
                // Lambert term against the light, plus ambient; blue has its own ambient. The
                // highlight reuses the same incidence raised to the 8th power and is added equally
                // to all channels. At incidence 1 with the defaults, red diffuse is 1.2 and
                // specular is 0.225.
                var incidence = Math.Max(0, Dot(normal, toLight));
                var diffuseR = Ambient + Light * incidence;
                var diffuseG = Ambient + Light * incidence;
                var diffuseB = AmbientBlue + Light * incidence;
                var specular = Specular * Math.Pow(incidence, 8) * Light;
                double emR = s.ER, emG = s.EG, emB = s.EB;
                if (s.Emission != null)
                {
                    // The emission map is sampled with the raw UVs; the main texture's scale and
                    // offset are not applied.
                    Sample(s.Emission, texU, texV, out var er, out var eg, out var eb, out _);
                    emR *= er; emG *= eg; emB *= eb;
                }

                // Depth is written only after the cutout test passes, so discarded texels do not
                // hide geometry behind them.
                depth[index] = viewZ;
                var outIndex = image.Index(x, y);
                // Channels are clamped only from above at 1. Output alpha is always 1, so texture
                // alpha affects only the cutout and does not reach the image.
                image.Pixels[outIndex] = (float)Math.Min(1, br * diffuseR + specular + emR);
                image.Pixels[outIndex + 1] = (float)Math.Min(1, bg * diffuseG + specular + emG);
                image.Pixels[outIndex + 2] = (float)Math.Min(1, bb * diffuseB + specular + emB);
                image.Pixels[outIndex + 3] = 1;
            }
        }

        /// <summary>
        /// Bilinear filtering with wrap-around. UVs are reduced to their fractional part, v is
        /// inverted, and texel centres sit at +0.5. For u = 0, fx = -0.5, so x0 = -1 wraps to
        /// Width-1 and is averaged 50/50 with column 0. The double modulo keeps negative
        /// coordinates in range.
        /// </summary>
        private static void Sample(RgbaImage tex, double u, double v, out double r, out double g, out double b, out double a)
        {
            var fx = (u - Math.Floor(u)) * tex.Width - 0.5;
            var fy = (1 - (v - Math.Floor(v))) * tex.Height - 0.5;
            var x0 = (int)Math.Floor(fx);
            var y0 = (int)Math.Floor(fy);
            var tx = fx - x0;
            var ty = fy - y0;
            r = g = b = a = 0;
            for (var dy = 0; dy < 2; dy++)
            for (var dx = 0; dx < 2; dx++)
            {
                var xx = ((x0 + dx) % tex.Width + tex.Width) % tex.Width;
                var yy = ((y0 + dy) % tex.Height + tex.Height) % tex.Height;
                var weight = (dx == 0 ? 1 - tx : tx) * (dy == 0 ? 1 - ty : ty);
                var i = tex.Index(xx, yy);
                r += tex.Pixels[i] * weight;
                g += tex.Pixels[i + 1] * weight;
                b += tex.Pixels[i + 2] * weight;
                a += tex.Pixels[i + 3] * weight;
            }
        }

        /// <summary>
        /// Reads index i as a 32-bit or 16-bit value at byte offset i*4 or i*2, in BitConverter's
        /// machine byte order.
        /// </summary>
        private static int Index(byte[] buffer, int i, bool wide) => wide ? BitConverter.ToInt32(buffer, i * 4) : BitConverter.ToUInt16(buffer, i * 2);

        private static (double x, double y, double z) Normalize(double x, double y, double z)
        {
            var length = Math.Sqrt(x * x + y * y + z * z);
            // Vectors shorter than 1e-12 become the zero vector instead of being divided by a
            // near-zero length.
            return length < 1e-12 ? (0, 0, 0) : (x / length, y / length, z / length);
        }

        private static (double x, double y, double z) Normalize((double x, double y, double z) a) => Normalize(a.x, a.y, a.z);

        private static (double x, double y, double z) Cross((double x, double y, double z) a, (double x, double y, double z) b)
            => (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        private static double Dot((double x, double y, double z) a, (double x, double y, double z) b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>
        /// The resolved material for one submesh. Defaults mean white, untextured, scale 1, no
        /// emission and cutout disabled.
        /// </summary>
        private sealed class Shading
        {
            public bool Skip;
            public RgbaImage Texture;
            public double ScaleU = 1, ScaleV = 1, OffsetU, OffsetV;
            public double R = 1, G = 1, B = 1, Cutoff = -1;
            public RgbaImage Emission;
            public double ER, EG, EB;
        }
    }
}
