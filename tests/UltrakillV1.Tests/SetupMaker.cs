/*
 * Under a new temporary root, builds a game folder with one bundle holding a texture, a mesh, a
 * sound bank and a sprite. It also builds a recipe folder with a template bundle, a Vorbis setup
 * file, a PNG and recipe.json. Steps refer to objects by path id: sources by their id in the game
 * bundle, targets by their id in the template. Tests edit Recipe and call WriteRecipe to rewrite
 * the JSON, and Dispose removes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UltrakillV1.Setup.Json;
using static UltrakillV1.Tests.BundleMaker;

namespace UltrakillV1.Tests
{
    /// <summary>
    /// A recipe folder (recipe.json, a template bundle of object shells, a Vorbis setup header, a
    /// PNG layer) and a game folder whose weapons/v1.bundle holds a texture, a mesh, an FSB5 clip
    /// in a .resource entry and a sprite. The recipe copies, converts, composes, bakes and renders
    /// into the template; its last step is optional and names an object the game lacks.
    /// </summary>
    public sealed class SetupMaker : IDisposable
    {
        /// <summary>
        /// These sixteen bytes are the 2x2 skin at four bytes per pixel, which the copy step has to
        /// carry over unchanged.
        /// </summary>
        public static readonly byte[] Skin = { 220, 150, 60, 255, 10, 20, 30, 255, 255, 255, 255, 255, 0, 0, 0, 255 };
        /// <summary>
        /// These are the y values of the arm's three vertices. Each vertex's x is its index and its
        /// z is 0, and the baked copy should have each y raised by 2.
        /// </summary>
        public static readonly float[] ArmY = { 0, 1, 0.5f };

        /// <summary>
        /// A new GUID per instance gives each SetupMaker its own folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "uk1-setup-" + Guid.NewGuid().ToString("N"));
        public string RecipeFolder => Path.Combine(Root, "UltrakillV1.Setup");
        public string GameFolder => Path.Combine(Root, "ULTRAKILL");
        public string AssetFolder => Path.Combine(Root, "assets");
        /// <summary>
        /// The recipe's bundles entry names this file as weapons/v1.bundle.
        /// </summary>
        public string GameBundle => Path.Combine(GameFolder, "ULTRAKILL_Data", "StreamingAssets", "aa", "StandaloneWindows64", "weapons", "v1.bundle");
        public readonly Dictionary<string, object> Recipe;

        /// <summary>
        /// Field layouts, built with BundleMaker's helpers, for the text, audio and sprite objects.
        /// </summary>
        static readonly Node TextAsset = N("TextAsset", "Base", Str("m_Name"), Str("m_Script"));
        static readonly Node AudioClip = N("AudioClip", "Base", Str("m_Name"), N("int", "m_Channels"), N("int", "m_Frequency"),
            N("StreamedResource", "m_Resource", Str("m_Source"), N("UInt64", "m_Offset"), N("UInt64", "m_Size")));
        static readonly Node Sprite = N("Sprite", "Base", Str("m_Name"),
            N("SpriteRenderData", "m_RD", PPtr("Texture2D", "texture"), Floats("Rectf", "textureRect", "x,y,width,height")));

        public SetupMaker()
        {
            // Only the bank and the Vorbis setup bytes are used: the bank goes into the bundle's
            // resource entry and the setup into the recipe folder.
            var (bank, setup, _) = FsbVorbisDecoderTests.Bank(15);
            // Three vertices of x, y, z floats take 36 bytes, and the triangle's three ushort
            // indices take 6 more.
            var arm = ArmY.SelectMany((y, i) => new[] { i, y, 0f }).SelectMany(BitConverter.GetBytes).ToArray();
            var triangle = new ushort[] { 0, 1, 2 }.SelectMany(BitConverter.GetBytes).ToArray();
            var channels = new object[] { new[] { 0, 0, 0, 3 } };
            // The sprite's texture is object 5, a 4x4 texture of 64 bytes. The clip's m_Resource
            // points at offset 0 of the resource entry and covers the bank's full length.
            var game = new List<Obj>
            {
                new Obj { PathId = 1, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "V1Skin"), ("m_Width", 2), ("m_Height", 2),
                    ("m_TextureFormat", 4), ("m_MipCount", 1), ("m_ImageCount", 1), ("image data", Skin)) },
                new Obj { PathId = 2, ClassId = 43, Type = UnityTypes.Mesh, Value = V(("m_Name", "V1Arm"),
                    ("m_SubMeshes", new object[] { V(("indexCount", 3), ("vertexCount", 3)) }), ("m_IndexBuffer", triangle),
                    ("m_VertexData", V(("m_VertexCount", 3), ("m_Channels", channels), ("m_DataSize", arm)))) },
                new Obj { PathId = 3, ClassId = 83, Type = AudioClip, Value = V(("m_Name", "Slide"), ("m_Channels", 1), ("m_Frequency", 44100),
                    ("m_Resource", V(("m_Source", "archive:/CAB-v1/CAB-v1.resource"), ("m_Offset", 0), ("m_Size", bank.Length)))) },
                new Obj { PathId = 4, ClassId = 213, Type = Sprite, Value = V(("m_Name", "Icon"), ("m_RD", V(("texture", 5L), ("textureRect", new[] { 0f, 0, 4, 4 })))) },
                new Obj { PathId = 5, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "IconTex"), ("m_Width", 4), ("m_Height", 4),
                    ("m_TextureFormat", 4), ("image data", Enumerable.Repeat((byte)255, 64).ToArray())) },
            };
            Directory.CreateDirectory(Path.GetDirectoryName(GameBundle));
            File.WriteAllBytes(GameBundle, Bundle(true, ("CAB-v1", SerializedFile(22, "2019.4.40f1", game), true), ("CAB-v1.resource", bank, false)));

            // Template objects are named shells that the steps fill in. Object 15 already has a
            // vertex count and channels for the bake, and GameObject 20 with Transform 21 is the
            // V1Pickup prefab that the pickupIcon step looks up.
            var template = new List<Obj>
            {
                new Obj { PathId = 10, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "V1Skin")) },
                new Obj { PathId = 11, ClassId = 49, Type = TextAsset, Value = V(("m_Name", "slide")) },
                new Obj { PathId = 12, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "V1Glow")) },
                new Obj { PathId = 13, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "SlideIcon")) },
                new Obj { PathId = 14, ClassId = 43, Type = UnityTypes.Mesh, Value = V(("m_Name", "V1Arm")) },
                new Obj { PathId = 15, ClassId = 43, Type = UnityTypes.Mesh, Value = V(("m_Name", "V1ArmPosed"),
                    ("m_VertexData", V(("m_VertexCount", 3), ("m_Channels", channels)))) },
                new Obj { PathId = 16, ClassId = 28, Type = UnityTypes.Texture2D, Value = V(("m_Name", "PickupIcon")) },
                new Obj { PathId = 20, ClassId = 1, Type = UnityTypes.GameObject, Value = V(("m_Component", new object[] { V(("component", 21L)) }),
                    ("m_Name", "V1Pickup"), ("m_IsActive", true)) },
                new Obj { PathId = 21, ClassId = 4, Type = UnityTypes.Transform, Value = V(("m_GameObject", 20L),
                    ("m_LocalRotation", new[] { 0f, 0, 0, 1 }), ("m_LocalScale", new[] { 1f, 1, 1 })) },
            };
            Directory.CreateDirectory(Path.Combine(RecipeFolder, "vorbis"));
            // The hash is taken over these same bytes, so templateSha256 matches until a test
            // replaces it.
            byte[] templateBytes = Bundle(false, ("CAB-template", SerializedFile(22, "2019.4.40f1", template), true));
            File.WriteAllBytes(Path.Combine(RecipeFolder, "template.bundle"), templateBytes);
            // The file name matches the key 1234ABCD in vorbisSetups.
            File.WriteAllBytes(Path.Combine(RecipeFolder, "vorbis", "1234ABCD.bin"), setup);
            File.WriteAllBytes(Path.Combine(RecipeFolder, "under.png"), ImagingTests.Png());

            // Each source names the v1 bundle, the object's path id, type and name, and a
            // signature that echoes its shape, such as 2x2 for the 2x2 skin or 1ch/44100 for the
            // mono clip.
            Dictionary<string, object> Source(long pathId, string type, string name, string signature) =>
                V(("bundle", "v1"), ("pathId", pathId), ("type", type), ("name", name), ("signature", signature));
            // emissiveMask reads target 10 and bake reads 14, and earlier copy steps fill both.
            // The bone is a column-major 4x4 matrix with 2 as its y translation. The optional cape
            // step names path id 9, which the game bundle lacks.
            Recipe = V(("assetVersion", "1"), ("outputFile", "ultrakillv1.bundle"), ("gameBuildId", "100"), ("gameUnityVersion", "2019.4.40f1"),
                ("template", "template.bundle"), ("templateSha256", Setup.Unity.SourceBundles.Sha256(templateBytes)),
                ("bundles", V(("v1", V(("file", "weapons/v1.bundle"), ("gameFile", "CAB-v1"))))),
                ("vorbisSetups", V(("1234ABCD", "vorbis/1234ABCD.bin"))),
                ("steps", new List<object>
                {
                    V(("op", "copy"), ("label", "skin"), ("target", 10L), ("source", Source(1, "Texture2D", "V1Skin", "2x2"))),
                    V(("op", "copy"), ("label", "arm"), ("target", 14L), ("source", Source(2, "Mesh", "V1Arm", "v3/i6/s1/b0"))),
                    V(("op", "sound"), ("label", "slide"), ("target", 11L), ("source", Source(3, "AudioClip", "Slide", "1ch/44100"))),
                    V(("op", "emissiveMask"), ("label", "glow"), ("target", 12L), ("from", 10L)),
                    V(("op", "skillIcon"), ("label", "slide icon"), ("target", 13L), ("source", Source(4, "Sprite", "Icon", "4x4")),
                        ("color", new[] { 255, 128, 0 }), ("angle", 0), ("box", 2), ("under", "under.png")),
                    V(("op", "bake"), ("label", "arm posed"), ("target", 15L), ("from", 14L),
                        ("bones", new List<object> { new[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 2, 0, 1 } })),
                    V(("op", "pickupIcon"), ("label", "pickup"), ("target", 16L), ("prefab", "V1Pickup"), ("color", new[] { 0, 0, 1 })),
                    V(("op", "copy"), ("label", "cape"), ("target", 10L), ("optional", true), ("source", Source(9, "Texture2D", "Cape", "8x8"))),
                }));
            WriteRecipe();
        }

        /// <summary>
        /// Writes the current Recipe, and tests call it again after changing entries.
        /// </summary>
        public void WriteRecipe() => File.WriteAllText(Path.Combine(RecipeFolder, "recipe.json"), MiniJson.Write(Recipe));

        /// <summary>
        /// Removes the recipe, game and asset folders together.
        /// </summary>
        public void Dispose() => Directory.Delete(Root, true);
    }
}
