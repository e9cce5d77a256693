// Stand-in for the AssetsTools.NET package: a type tree node, read from the blob format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// Builds a field template tree from a serialized file's type tree blob. ReadBlob reads the
    /// flat depth-first node list and the string buffer, then hangs each node under the last node
    /// one level above it. Resolve then sets value types from the leaves upward, so a parent's
    /// choice can look at its children's resolved types. This stub builds templates only from an
    /// embedded type tree, while AssetsTools.NET can also build them from a class database.
    /// </summary>
    public enum AssetValueType
    {
        None, Bool, Int8, UInt8, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, Array, ByteArray,
    }

    public class AssetTypeTemplateField
    {
        public string Name, Type;
        public AssetValueType ValueType;
        public bool IsArray, IsAligned;
        public List<AssetTypeTemplateField> Children = new List<AssetTypeTemplateField>();

        /// <summary>Unity's built-in strings, each at the offset its place in this text gives; a type
        /// tree names them by offset with the high bit set.</summary>
        const string CommonStrings = "AABB\0AnimationClip\0AnimationCurve\0AnimationState\0Array\0Base\0BitField\0bitset\0bool\0char\0ColorRGBA\0Component\0data\0deque\0double\0dynamic_array\0FastPropertyName\0first\0float\0Font\0GameObject\0Generic Mono\0GradientNEW\0GUID\0GUIStyle\0int\0list\0long long\0map\0Matrix4x4f\0MdFour\0MonoBehaviour\0MonoScript\0m_ByteSize\0m_Curve\0m_EditorClassIdentifier\0m_EditorHideFlags\0m_Enabled\0m_ExtensionPtr\0m_GameObject\0m_Index\0m_IsArray\0m_IsStatic\0m_MetaFlag\0m_Name\0m_ObjectHideFlags\0m_PrefabInternal\0m_PrefabParentObject\0m_Script\0m_StaticEditorFlags\0m_Type\0m_Version\0Object\0pair\0PPtr<Component>\0PPtr<GameObject>\0PPtr<Material>\0PPtr<MonoBehaviour>\0PPtr<MonoScript>\0PPtr<Object>\0PPtr<Prefab>\0PPtr<Sprite>\0PPtr<TextAsset>\0PPtr<Texture>\0PPtr<Texture2D>\0PPtr<Transform>\0Prefab\0Quaternionf\0Rectf\0RectInt\0RectOffset\0second\0set\0short\0size\0SInt16\0SInt32\0SInt64\0SInt8\0staticvector\0string\0TextAsset\0TextMesh\0Texture\0Texture2D\0Transform\0TypelessData\0UInt16\0UInt32\0UInt64\0UInt8\0unsigned int\0unsigned long long\0unsigned short\0vector\0Vector2f\0Vector3f\0Vector4f\0m_ScriptingClassIdentifier\0Gradient\0Type*\0int2_storage\0int3_storage\0BoundsInt\0m_CorrespondingSourceObject\0m_PrefabInstance\0m_PrefabAsset\0FileSize\0Hash128\0";

        /// <summary>Nodes in depth-first order, each with its level; then the local string buffer.</summary>
        internal static AssetTypeTemplateField ReadBlob(AssetsFileReader r, bool withRefHash)
        {
            int count = r.ReadInt32(), stringSize = r.ReadInt32();
            var nodes = new (int Level, byte Flags, uint Type, uint Name, int Meta)[count];
            for (int i = 0; i < count; i++)
            {
                r.ReadUInt16();
                byte level = r.ReadByte(), flags = r.ReadByte();
                uint type = r.ReadUInt32(), name = r.ReadUInt32();
                r.ReadInt32();
                r.ReadInt32();
                nodes[i] = (level, flags, type, name, r.ReadInt32());
                if (withRefHash) r.ReadUInt64();
            }
            var strings = r.ReadBytes(stringSize);
            var parents = new List<AssetTypeTemplateField>();
            AssetTypeTemplateField root = null;
            foreach (var n in nodes)
            {
                var field = new AssetTypeTemplateField
                {
                    Type = Text(strings, n.Type), Name = Text(strings, n.Name),
                    IsArray = (n.Flags & 1) != 0, IsAligned = (n.Meta & 0x4000) != 0,
                };
                if (n.Level == 0) root = field;
                else parents[n.Level - 1].Children.Add(field);
                if (parents.Count > n.Level) parents.RemoveRange(n.Level, parents.Count - n.Level);
                parents.Add(field);
            }
            root.Resolve();
            return root;
        }

        static string Text(byte[] local, uint offset)
        {
            if ((offset & 0x80000000) != 0)
            {
                int at = (int)(offset & 0x7FFFFFFF);
                if (at >= CommonStrings.Length) throw new InvalidDataException("Unknown common string at " + at);
                return CommonStrings.Substring(at, CommonStrings.IndexOf('\0', at) - at);
            }
            int end = Array.IndexOf(local, (byte)0, (int)offset);
            return Encoding.UTF8.GetString(local, (int)offset, (end < 0 ? local.Length : end) - (int)offset);
        }

        void Resolve()
        {
            foreach (var child in Children) child.Resolve();
            ValueType = ValueTypeOf(Type);
            // UInt8 arrays and TypelessData are read as one byte array.
            if (Type == "TypelessData") IsArray = true;
            if (IsArray) ValueType = Children.Count < 2 || Children[1].ValueType == AssetValueType.UInt8 ? AssetValueType.ByteArray : AssetValueType.Array;
            // A string's length-prefixed bytes align as its inner array does.
            if (ValueType == AssetValueType.String && Children.Count > 0 && Children[0].IsAligned) IsAligned = true;
        }

        static AssetValueType ValueTypeOf(string type)
        {
            switch (type)
            {
                case "bool": return AssetValueType.Bool;
                case "SInt8": return AssetValueType.Int8;
                case "UInt8": case "char": return AssetValueType.UInt8;
                case "SInt16": case "short": return AssetValueType.Int16;
                case "UInt16": case "unsigned short": return AssetValueType.UInt16;
                case "SInt32": case "int": case "Type*": return AssetValueType.Int32;
                case "UInt32": case "unsigned int": return AssetValueType.UInt32;
                case "SInt64": case "long long": return AssetValueType.Int64;
                case "UInt64": case "unsigned long long": case "FileSize": return AssetValueType.UInt64;
                case "float": return AssetValueType.Float;
                case "double": return AssetValueType.Double;
                case "string": return AssetValueType.String;
                default: return AssetValueType.None;
            }
        }
    }
}
