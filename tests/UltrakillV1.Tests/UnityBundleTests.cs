/*
 * Builds a small Unity bundle on disk with BundleMaker and checks the setup library against it.
 * The checks cover field and raw-byte reads, cross-file references, resource slices, texture
 * decoding, mesh vertex access, icon rendering of a prefab, and a texture edit written back,
 * repacked with LZ4 and read again. Make writes the bundle under a fresh temporary directory and
 * keeps its object list in _objects, so each test calls it before opening SourceBundles or
 * AssetsManager on the result. xUnit builds a new instance per test, and Dispose removes that
 * instance's directory with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetsTools.NET;
using AssetsTools.NET.Extra;
using UltrakillV1.Setup.Imaging;
using UltrakillV1.Setup.Render;
using UltrakillV1.Setup.Unity;
using Xunit;
using static UltrakillV1.Tests.BundleMaker;

namespace UltrakillV1.Tests
{
    public sealed class UnityBundleTests : IDisposable
    {
        /// <summary>
        /// Rel is the bundle's path relative to _dir, as SourceBundles takes it; Resource names the
        /// second bundle entry the way serialized data addresses it, the archive:/ prefix then CAB
        /// name and file name.
        /// </summary>
        const string Rel = "sub/scene.bundle", Resource = "archive:/CAB-test/CAB-test.resource";
        /// <summary>
        /// Each test instance gets its own directory from a new Guid; Make creates it through
        /// CreateDirectory on its sub folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "uk1-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by Make; tests index it by position (4 is texture path ID 10, 6 is mesh path ID
        /// 20) to compare raw bytes, so reordering the list breaks those checks.
        /// </summary>
        List<Obj> _objects;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Concatenates the BitConverter bytes of each float, four per value, in the platform's
        /// byte order.
        /// </summary>
        static byte[] Floats(params float[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>A prefab "Gun" (GameObject 1, Transform 2, MeshFilter 3, MeshRenderer 4) drawing
        /// the quad mesh 20 with material 30, whose main texture is the DXT1 texture 11.</summary>
        string Make(int version, bool lz4)
        {
            // Four vertices of 8 floats, 32 bytes each: position x, y, 0, then normal 0, 0, -1,
            // then UV 0.5, 0.5 for every corner.
            var quad = new List<byte>();
            foreach (var (x, y) in new[] { (-0.5f, -0.5f), (0.5f, -0.5f), (0.5f, 0.5f), (-0.5f, 0.5f) })
                quad.AddRange(Floats(x, y, 0, 0, 0, -1, 0.5f, 0.5f));
            // Two triangles in one winding and the same two reversed, so the quad faces both ways;
            // twelve two-byte indices give 24 bytes.
            var indices = new ushort[] { 0, 1, 2, 0, 2, 3, 0, 2, 1, 0, 3, 2 }.SelectMany(BitConverter.GetBytes).ToArray();
            // Per channel stream, offset, format and dimension, matching the vertex layout above:
            // position at byte 0 with 3 components, normal at 12 with 3, two unused channels with
            // dimension 0, and UV0 at 24 with 2.
            var channels = new object[] { new[] { 0, 0, 0, 3 }, new[] { 0, 12, 0, 3 }, new int[4], new int[4], new[] { 0, 24, 0, 2 } };
            _objects = new List<Obj>
            {
                new Obj { PathId = 1, ClassId = 1, Type = UnityTypes.GameObject, Value = V(("m_Component",
                    new object[] { V(("component", 2L)), V(("component", 3L)), V(("component", 4L)) }), ("m_Name", "Gun"), ("m_IsActive", true)) },
                new Obj { PathId = 2, ClassId = 4, Type = UnityTypes.Transform, Value = V(("m_GameObject", 1L),
                    ("m_LocalRotation", new[] { 0f, 0, 0, 1 }), ("m_LocalScale", new[] { 1f, 1, 1 })) },
                new Obj { PathId = 3, ClassId = 33, Type = UnityTypes.MeshFilter, Value = V(("m_GameObject", 1L), ("m_Mesh", 20L)) },
                new Obj { PathId = 4, ClassId = 23, Type = UnityTypes.MeshRenderer, Value = V(("m_GameObject", 1L), ("m_Enabled", true),
                    ("m_Materials", new object[] { 30L })) },
                new Obj { PathId = 10, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "Colors"), ("m_Width", 2), ("m_Height", 2),
                    ("m_TextureFormat", 4), ("image data", new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 128 })) },
                // One DXT1 block: red and blue, pixel 0 (bottom left) blue, the rest red.
                new Obj { PathId = 11, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "Red"), ("m_Width", 4), ("m_Height", 4),
                    ("m_TextureFormat", 10), ("image data", new byte[] { 0x00, 0xF8, 0x1F, 0x00, 1, 0, 0, 0 })) },
                new Obj { PathId = 20, ClassId = 43, Type = UnityTypes.Mesh, Value = V(("m_Name", "Quad"),
                    ("m_SubMeshes", new object[] { V(("indexCount", 12), ("vertexCount", 4)) }), ("m_IndexBuffer", indices),
                    ("m_VertexData", V(("m_VertexCount", 4), ("m_Channels", channels), ("m_DataSize", quad.ToArray())))) },
                new Obj { PathId = 30, ClassId = 21, Type = UnityTypes.Material, Value = V(("m_Name", "Red"), ("m_SavedProperties", V(
                    ("m_TexEnvs", new object[] { V(("first", "_MainTex"), ("second", V(("m_Texture", 11L), ("m_Scale", new[] { 1f, 1 })))) }),
                    ("m_Colors", new object[] { V(("first", "_Color"), ("second", new[] { 1f, 1, 1, 1 })) })))) },
            };
            // The serialized file gets one external reference, CAB-other, which file ID 1 in a
            // PPtr points at; the reference check in the first test relies on it.
            var cab = SerializedFile(version, "2019.4.40f1", _objects, "archive:/CAB-other/CAB-other");
            var path = Path.Combine(_dir, "sub", "scene.bundle");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The bundle holds the serialized file under CAB-test and a ten-byte resource whose
            // bytes equal their offsets 0 to 9, so a read at offset n starts with byte n.
            File.WriteAllBytes(path, Bundle(lz4, ("CAB-test", cab, true), ("CAB-test.resource", Enumerable.Range(0, 10).Select(i => (byte)i).ToArray(), false)));
            return path;
        }

        /// <summary>
        /// Reads the four floats of pixel (x, y), starting at the offset Index gives.
        /// </summary>
        static float[] Pixel(RgbaImage image, int x, int y) => image.Pixels.Skip(image.Index(x, y)).Take(4).ToArray();

        [Theory]
        [InlineData(21, false)]
        [InlineData(22, true)]
        public void SourceBundles_ReadFieldsRawBytesReferencesAndResources(int version, bool lz4)
        {
            Make(version, lz4);
            using var sources = new SourceBundles(_dir);
            Assert.Equal("CAB-test", sources.CabName(Rel));
            Assert.Equal("2019.4.40f1", sources.UnityVersion(Rel));
            var gun = sources.Read(Rel, 1);
            Assert.Equal("Gun", gun["m_Name"].AsString);
            Assert.True(gun["m_IsActive"].AsBool);
            // Component PPtrs come back as m_PathID children under the Array node, in the order
            // they were written.
            Assert.Equal(new long[] { 2, 3, 4 }, gun["m_Component"]["Array"].Children.Select(c => c["component"]["m_PathID"].AsLong));
            // An unknown path ID gives null rather than throwing.
            Assert.Null(sources.Read(Rel, 999));
            // _objects[4] is texture 10; its raw bytes must equal those the maker serialized.
            Assert.Equal(_objects[4].Bytes, sources.RawBytes(Rel, sources.Info(Rel, 10)));
            var map = new ReferenceMap();
            map.Add("CAB-other", 5, 50);
            // File ID 1 resolves to CAB-other, the first external, so path ID 5 maps to the 50
            // registered above.
            Assert.Equal(50, map.For(sources.File0(Rel).file, "CAB-test")(1, 5));
            // Offset 3 for 3 bytes returns 3, 4, 5; offset 8 for 5 bytes would reach byte 13, past
            // the 10-byte resource, and must throw.
            Assert.Equal(new byte[] { 3, 4, 5 }, sources.ReadResource(Rel, Resource, 3, 3));
            Assert.Throws<InvalidDataException>(() => sources.ReadResource(Rel, Resource, 8, 5));
            // A path climbing out of the source directory is refused.
            Assert.Throws<InvalidDataException>(() => sources.BundlePath("../outside.bundle"));
        }

        [Fact]
        public void TexturesDecodeAndMeshVerticesRead()
        {
            Make(22, true);
            using var sources = new SourceBundles(_dir);
            // Pixel (0, 0) must be blue and (0, 1) red, and pixel (1, 0) has alpha 128/255, so
            // 8-bit channels come out scaled to 0..1.
            var colors = TextureCodec.Decode(sources.Read(Rel, 10));
            Assert.Equal(new[] { 0f, 0, 1, 1 }, Pixel(colors, 0, 0));
            Assert.Equal(new[] { 1f, 0, 0, 1 }, Pixel(colors, 0, 1));
            Assert.Equal(128 / 255f, Pixel(colors, 1, 0)[3]);
            // The block's pixel 0, bottom left, comes back at y = 3, so the decoded image's rows
            // run top to bottom.
            var dxt = TextureCodec.Decode(sources.Read(Rel, 11));
            Assert.Equal(new[] { 0f, 0, 1, 1 }, Pixel(dxt, 0, 3));
            Assert.Equal(new[] { 1f, 0, 0, 1 }, Pixel(dxt, 1, 1));

            var mesh = sources.Read(Rel, 20);
            var vertices = new MeshVertexData(mesh["m_VertexData"]);
            // Get takes channel, vertex and component: vertex 2's x is 0.5, vertex 3's normal z is
            // -1, vertex 1's second UV component is 0.5.
            Assert.Equal(0.5f, vertices.Get(MeshVertexData.Position, 2, 0));
            Assert.Equal(-1f, vertices.Get(MeshVertexData.Normal, 3, 2));
            Assert.Equal(0.5f, vertices.Get(MeshVertexData.UV0, 1, 1));
            // None of the five channels describes tangents, so Has reports false.
            Assert.False(vertices.Has(MeshVertexData.Tangent));
            // The mesh has no m_BindPose: the missing field counts as empty.
            Assert.Equal("v4/i24/s1/b0", Signatures.Of(AssetClassID.Mesh, mesh));
        }

        [Fact]
        public void PickupIconDrawsThePrefabOverTheBackground()
        {
            // The scene is read straight through AssetsManager here; finally unloads everything so
            // its streams are closed before Dispose deletes the directory.
            var manager = new AssetsManager();
            try
            {
                var file = manager.LoadAssetsFileFromBundle(manager.LoadBundleFile(Make(22, true)), 0);
                var scene = new SceneReader(manager, file, null);
                // FindRoot looks the prefab up by name and returns the GameObject's path ID, 1.
                long root = scene.FindRoot("Gun");
                Assert.Equal(1, root);
                var icon = new PickupIconRenderer(scene).Render(root, 0, 0, 1);
                // Pixel (128, 128) must be covered by the quad: fully opaque and red-dominant from
                // texture 11.
                var covered = Pixel(icon, 128, 128);
                Assert.Equal(1f, covered[3]);
                Assert.True(covered[0] > 0.5f && covered[2] < 0.5f, "the red texture shows");
                // The corner (0, 0) stays background: blue with zero alpha.
                Assert.Equal(new[] { 0f, 0, 1, 0 }, Pixel(icon, 0, 0));
            }
            finally { manager.UnloadAll(true); }
        }

        [Fact]
        public void EditedTextureSurvivesWriteReadAndLz4Pack()
        {
            // An uncompressed template, so the LZ4 check at the end shows the packing done in this
            // test.
            var template = Make(22, false);
            var manager = new AssetsManager();
            var bundle = manager.LoadBundleFile(template, true);
            var file = manager.LoadAssetsFileFromBundle(bundle, 0, false);
            var texture = manager.GetBaseField(file, file.file.GetAssetInfo(10));
            var image = RgbaImage.Solid(3, 1, 1, 0, 0, 1);
            // m_Name is changed as well, so the read-back shows the whole object was replaced, not
            // only its pixels.
            TextureCodec.Write(texture, image, true);
            texture["m_Name"].AsString = "Edited";
            // As the builder writes back: object, serialized file, uncompressed bundle, then LZ4.
            file.file.GetAssetInfo(10).SetNewData(texture);
            // Directory entry 0 is the serialized file CAB-test; the resource entry is left as it
            // was, which the last check confirms.
            bundle.file.BlockAndDirInfo.DirectoryInfos[0].SetNewData(file.file);
            string raw = Path.Combine(_dir, "out.raw"), packed = Path.Combine(_dir, "sub", "out.bundle");
            // Offset 0 writes the whole bundle uncompressed; packing is a second pass over a
            // bundle read back from that file.
            using (var writer = new AssetsFileWriter(raw)) bundle.file.Write(writer, 0);
            var rawBundle = new AssetBundleFile();
            using (var reader = new AssetsFileReader(File.OpenRead(raw)))
            {
                rawBundle.Read(reader);
                using (var writer = new AssetsFileWriter(packed)) rawBundle.Pack(writer, AssetBundleCompressionType.LZ4);
                rawBundle.Close();
            }
            // Releases the streams on the template and the edited bundle before SourceBundles
            // opens the directory.
            manager.UnloadAll(true);

            using var sources = new SourceBundles(_dir);
            // The low six bits of a block's flags hold its compression type, so the output must
            // really be compressed, not stored.
            Assert.Equal(3, sources.Bundle("sub/out.bundle").file.BlockAndDirInfo.BlockInfos[0].Flags & 0x3F);
            var edited = sources.Read("sub/out.bundle", 10);
            Assert.Equal("Edited", edited["m_Name"].AsString);
            // Decoded pixels must equal the written image exactly, so Write and Decode round-trip
            // this image without loss.
            Assert.Equal(image.Pixels, TextureCodec.Decode(edited).Pixels);
            // The mesh keeps the exact bytes the maker wrote, so the edit touched only object 10.
            Assert.Equal(_objects[6].Bytes, sources.RawBytes("sub/out.bundle", sources.Info("sub/out.bundle", 20)));
            // The last resource byte, at offset 9, reads back as 9, so the resource entry survived
            // repacking.
            Assert.Equal(new byte[] { 9 }, sources.ReadResource("sub/out.bundle", Resource, 9, 1));
        }
    }
}
