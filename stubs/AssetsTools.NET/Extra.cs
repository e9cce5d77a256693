// Stand-in for the AssetsTools.NET package: the manager that opens bundles and their serialized files.
using System;
using System.Collections.Generic;
using System.IO;

namespace AssetsTools.NET.Extra
{
    /// <summary>Unity class ids.</summary>
    public enum AssetClassID
    {
        GameObject = 1, Transform = 4, Material = 21, MeshRenderer = 23, Texture2D = 28, MeshFilter = 33,
        Mesh = 43, Shader = 48, TextAsset = 49, AnimationClip = 74, AudioClip = 83, Avatar = 90,
        AnimatorController = 91, Animator = 95, MonoBehaviour = 114, MonoScript = 115, Font = 128,
        SkinnedMeshRenderer = 137, AssetBundle = 142, Sprite = 213, RectTransform = 224,
    }

    public class BundleFileInstance
    {
        public AssetBundleFile file;
    }

    public class AssetsFileInstance
    {
        public AssetsFile file;
    }

    public class AssetsManager
    {
        readonly List<AssetBundleFile> _bundles = new List<AssetBundleFile>();
        readonly List<AssetsFile> _files = new List<AssetsFile>();

        /// <summary>The blocks are decompressed into memory on load, packed or not.</summary>
        public BundleFileInstance LoadBundleFile(string path, bool unpackIfPacked = true)
        {
            var bundle = new AssetBundleFile();
            var reader = new AssetsFileReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
            try { bundle.Read(reader); }
            catch { reader.Close(); throw; }
            _bundles.Add(bundle);
            return new BundleFileInstance { file = bundle };
        }

        /// <summary>
        /// loadDeps is ignored in this stub; in AssetsTools.NET, passing true also loads the files
        /// this one depends on.
        /// </summary>
        public AssetsFileInstance LoadAssetsFileFromBundle(BundleFileInstance bunInst, int index, bool loadDeps = false)
        {
            var bytes = bunInst.file.Entry(bunInst.file.BlockAndDirInfo.DirectoryInfos[index]);
            var file = new AssetsFile();
            file.Read(new AssetsFileReader(new MemoryStream(bytes)));
            _files.Add(file);
            return new AssetsFileInstance { file = file };
        }

        public AssetTypeValueField GetBaseField(AssetsFileInstance inst, AssetFileInfo info)
        {
            var bytes = inst.file.ObjectBytes(info);
            return AssetTypeValueField.Read(inst.file.TemplateOf(info), new AssetsFileReader(new MemoryStream(bytes)));
        }

        /// <summary>
        /// unloadClassData is ignored in this stub; in AssetsTools.NET, passing true also unloads
        /// the loaded class database and class package.
        /// </summary>
        public void UnloadAll(bool unloadClassData = false)
        {
            foreach (var bundle in _bundles) bundle.Close();
            foreach (var file in _files) file.Reader.Close();
            _bundles.Clear();
            _files.Clear();
        }
    }

    public static class ValueBuilder
    {
        public static AssetTypeValueField DefaultValueFieldFromArrayTemplate(AssetTypeValueField arrayField)
            => DefaultValueFieldFromTemplate(arrayField.TemplateField.Children[1]);

        public static AssetTypeValueField DefaultValueFieldFromTemplate(AssetTypeTemplateField t)
        {
            var f = new AssetTypeValueField { TemplateField = t };
            if (t.ValueType == AssetValueType.Array) f.Value = new AssetTypeValue(t.ValueType, new AssetTypeArrayInfo(0));
            else if (t.ValueType == AssetValueType.ByteArray || t.ValueType == AssetValueType.String)
                f.Value = new AssetTypeValue(t.ValueType, Array.Empty<byte>());
            else if (t.ValueType == AssetValueType.Bool) f.Value = new AssetTypeValue(t.ValueType, false);
            else if (t.ValueType != AssetValueType.None) f.Value = new AssetTypeValue(t.ValueType, Convert.ChangeType(0, Clr(t.ValueType)));
            else foreach (var child in t.Children) f.Children.Add(DefaultValueFieldFromTemplate(child));
            return f;
        }

        static Type Clr(AssetValueType t) => t switch
        {
            AssetValueType.Int8 => typeof(sbyte), AssetValueType.UInt8 => typeof(byte),
            AssetValueType.Int16 => typeof(short), AssetValueType.UInt16 => typeof(ushort),
            AssetValueType.Int32 => typeof(int), AssetValueType.UInt32 => typeof(uint),
            AssetValueType.Int64 => typeof(long), AssetValueType.UInt64 => typeof(ulong),
            AssetValueType.Float => typeof(float), _ => typeof(double),
        };
    }
}
