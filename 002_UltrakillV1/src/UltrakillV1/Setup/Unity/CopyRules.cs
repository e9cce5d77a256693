/*
 * Copies Unity asset field trees from a source asset into a target asset of the same class.
 * CopyRules chooses the asset classes to copy and the top-level field paths each class leaves
 * untouched, and it patches Mesh channel dimensions and streamed texel or vertex bytes.
 * ReferenceMap turns a source (file ID, path ID) pair into a path ID in the target file.
 * FieldCopier walks the target tree and pulls the field of the same name from the source,
 * rewriting each PPtr through RemapPPtr; ReferenceMap.For returns a delegate of that shape. Keep
 * and RemapPPtr are read during Copy and Clear, so set them before calling either.
 */
using System;
using System.Collections.Generic;
using AssetsTools.NET;
using AssetsTools.NET.Extra;

namespace UltrakillV1.Setup.Unity;

public static class CopyRules
{
    /// <summary>
    /// Asset classes listed for copying. KeepFor gives Texture2D, Mesh and Font their own keep
    /// sets, and AnimationClip, Avatar and AnimatorController fall back to keeping only m_Name.
    /// </summary>
    public static readonly AssetClassID[] CopiedTypes =
    {
        AssetClassID.Texture2D,
        AssetClassID.Mesh,
        AssetClassID.AnimationClip,
        AssetClassID.Avatar,
        AssetClassID.AnimatorController,
        AssetClassID.Font,
    };

    /// <summary>
    /// Only a Mesh is changed: each channel's dimension byte keeps just its low four bits, so 0x23
    /// becomes 0x03. MeshVertexData applies the same mask when it reads the channels.
    /// </summary>
    public static void Downgrade(AssetClassID type, AssetTypeValueField target)
    {
        if (type != AssetClassID.Mesh) return;
        foreach (var channel in target["m_VertexData"]["m_Channels"]["Array"].Children)
            channel["dimension"].AsByte &= 0x0F;
    }

    /// <remarks>Texel data lives outside the asset behind a StreamingInfo. Copied as it stands, it names a .resS file that the target does not have, and nothing is shown.</remarks>
    public static void InlineStreamData(AssetClassID type, AssetTypeValueField target,
        AssetTypeValueField source, Func<string, long, long, byte[]> readResource)
    {
        // The stream info comes from the source. A dummy field means the asset has no
        // m_StreamData, and then nothing is done, not even clearing.
        var info = source["m_StreamData"];
        if (info.IsDummy) return;
        // A size of zero skips the read, but the target's stream info is still cleared below.
        long size = (long)info["size"].AsULong;
        if (size > 0)
        {
            // readResource receives the path, offset and size and returns the bytes. A Texture2D
            // stores them as its image data and a Mesh as its vertex data bytes. Any other class
            // reads them and stores nothing.
            var data = readResource(info["path"].AsString, (long)info["offset"].AsULong, size);
            if (type == AssetClassID.Texture2D) FieldCopier.WriteBytes(target["image data"], data);
            else if (type == AssetClassID.Mesh) FieldCopier.WriteBytes(target["m_VertexData"]["m_DataSize"], data);
        }
        // Clearing runs even when no bytes were read, so the target never keeps a path from the
        // source.
        ClearStream(target);
    }

    /// <summary>
    /// Zeroes the offset and size and empties the path in place. A target without m_StreamData is
    /// left as it is.
    /// </summary>
    public static void ClearStream(AssetTypeValueField target)
    {
        var info = target["m_StreamData"];
        if (info.IsDummy) return;
        info["offset"].AsULong = 0;
        info["size"].AsUInt = 0;
        info["path"].AsString = "";
    }

    /// <summary>
    /// Top-level field paths that FieldCopier skips for a Texture2D, so the target keeps its own
    /// values. Width, height, format and image data are not listed, so they come from the source.
    /// </summary>
    static readonly HashSet<string> TextureKeep = new()
    {
        "m_Name", "m_ForcedFallbackFormat",
        "m_DownscaleFallback", "m_IsAlphaChannelOptional", "m_IsReadable", "m_IsPreProcessed",
        "m_IgnoreMasterTextureLimit", "m_IgnoreMipmapLimit", "m_MipmapLimitGroupName",
        "m_StreamingMipmaps", "m_StreamingMipmapsPriority",
        "m_TextureSettings", "m_LightmapFormat", "m_ColorSpace", "m_PlatformBlob",
    };
    /// <summary>
    /// A Mesh keeps only its name and its readable and keep flags. Vertex, index, submesh and
    /// bind-pose data are copied.
    /// </summary>
    static readonly HashSet<string> MeshKeep = new()
    {
        "m_Name",
        "m_IsReadable", "m_KeepVertices", "m_KeepIndices",
    };
    /// <summary>
    /// Default keep set for every class that KeepFor does not name.
    /// </summary>
    static readonly HashSet<string> NameOnly = new() { "m_Name" };

    /// <summary>
    /// A Font keeps its own default material and texture references, so those PPtrs are neither
    /// remapped nor counted as unresolved.
    /// </summary>
    static readonly HashSet<string> FontKeep = new() { "m_Name", "m_DefaultMaterial", "m_Texture" };

    /// <summary>
    /// Returns the shared static set itself, not a copy. Adding to the result changes it for every
    /// later lookup of that class.
    /// </summary>
    public static HashSet<string> KeepFor(AssetClassID type) => type switch
    {
        AssetClassID.Texture2D => TextureKeep,
        AssetClassID.Mesh => MeshKeep,
        AssetClassID.Font => FontKeep,
        _ => NameOnly,
    };
}

/// <summary>
/// Maps a (source CAB name, path ID) pair to a path ID in the target file. Keys are lower-cased
/// when added and when looked up, so CAB names match regardless of case.
/// </summary>
public sealed class ReferenceMap
{
    /// <summary>
    /// Consulted only when the map has no entry. It receives the CAB name in its original case and
    /// may return null, which leaves the reference unresolved.
    /// </summary>
    public Func<string, long, long?> Fallback;
    readonly Dictionary<(string Cab, long Path), long> _map = new();

    /// <summary>
    /// Adding the same key twice overwrites the earlier target path ID.
    /// </summary>
    public void Add(string sourceCab, long sourcePathId, long templatePathId)
        => _map[(sourceCab.ToLowerInvariant(), sourcePathId)] = templatePathId;

    /// <summary>
    /// Builds a resolver for one source file. File ID 0 means that file itself, and file ID n means
    /// external n-1; for example, file ID 2 reads Externals[1].
    /// </summary>
    public Func<int, long, long?> For(AssetsFile sourceFile, string sourceCab) => (fileId, pathId) =>
    {
        string cab;
        if (fileId == 0) cab = sourceCab;
        else
        {
            var ext = sourceFile.Metadata.Externals;
            // An external index past the end yields null, which FieldCopier counts as unresolved.
            if (fileId - 1 >= ext.Count) return null;
            // Only the last path segment is kept, so "archive:/CAB-abc/CAB-abc" becomes "CAB-abc".
            cab = System.IO.Path.GetFileName(ext[fileId - 1].PathName
                .Replace("archive:/", "").Replace('/', System.IO.Path.DirectorySeparatorChar));
        }
        return _map.TryGetValue((cab.ToLowerInvariant(), pathId), out var t) ? t
            : Fallback?.Invoke(cab, pathId);
    };
}

/// <summary>Given two assets of the same shape, makes the left identical to the right, substituting References.</summary>
public sealed class FieldCopier
{
    /// <summary>
    /// Dotted paths from the root, with the root itself excluded, that Copy and Clear leave
    /// untouched. Array elements add "[]" to the path, so "m_Name" matches only the top-level name.
    /// </summary>
    public HashSet<string> Keep = new();
    /// <summary>
    /// Maps a source file ID and path ID to a path ID in the target's own file, with null counted
    /// as unresolved. If this is unset, every non-null reference stays unresolved.
    /// </summary>
    public Func<int, long, long?> RemapPPtr;
    /// <summary>
    /// Counts target fields that have no source value. Both counters accumulate across calls on the
    /// same instance.
    /// </summary>
    public int DroppedFields { get; private set; }
    public int UnresolvedReferences { get; private set; }

    /// <summary>
    /// The root path is empty, and an empty path is never checked against Keep.
    /// </summary>
    public void Copy(AssetTypeValueField target, AssetTypeValueField source) => CopyField(target, source, "");

    void CopyField(AssetTypeValueField dst, AssetTypeValueField src, string path)
    {
        // Keep is matched on the full path, so a kept struct skips its whole subtree.
        if (path.Length > 0 && Keep.Contains(path)) return;

        // A PPtr is checked before any other shape, so its file ID and path ID are remapped
        // instead of being copied as plain numbers.
        if (IsPPtr(dst))
        {
            var fileId = dst["m_FileID"];
            var pathId = dst["m_PathID"];
            long sourcePathId = src["m_PathID"].AsLong;
            // A null source reference (path ID 0) also nulls the target reference, with no lookup.
            if (sourcePathId == 0)
            {
                fileId.AsInt = 0; pathId.AsLong = 0;
                return;
            }
            long? mapped = RemapPPtr?.Invoke(src["m_FileID"].AsInt, sourcePathId);
            // A mapped reference always gets file ID 0, which points into the target file itself.
            if (mapped.HasValue) { fileId.AsInt = 0; pathId.AsLong = mapped.Value; return; }
            // An unmapped reference keeps whatever file ID and path ID the target already held.
            UnresolvedReferences++;
            return;
        }

        // A packed byte array takes the source bytes whole, whether the source is packed or
        // element-wise.
        if (dst.Value is { ValueType: AssetValueType.ByteArray })
        {
            dst.AsByteArray = ReadBytes(src);
            return;
        }

        if (dst.Value is { ValueType: AssetValueType.Array })
        {
            CopyArray(dst, src, path);
            return;
        }

        // For a leaf with no source value, the target keeps its own value and the field is counted
        // as dropped.
        if (dst.Value != null && dst.Children.Count == 0)
        {
            if (src.Value == null) { DroppedFields++; return; }
            SetScalar(dst, src.Value);
            return;
        }

        // Structs recurse by field name. Fields found only in the source are ignored, and fields
        // found only in the target keep their value and are counted as dropped.
        foreach (var child in dst.Children)
        {
            var sourceChild = src[child.FieldName];
            if (sourceChild.IsDummy) { DroppedFields++; continue; }
            CopyField(child, sourceChild, path.Length == 0 ? child.FieldName : path + "." + child.FieldName);
        }
    }

    /// <summary>
    /// Makes the target array the source's length. Existing target elements are reused in order,
    /// missing ones are built from the array template, and extras past the source length are
    /// discarded.
    /// </summary>
    void CopyArray(AssetTypeValueField dst, AssetTypeValueField src, string path)
    {
        // The source may be the array itself or a wrapper whose "Array" child holds it.
        var srcArray = src.Value is { ValueType: AssetValueType.Array } ? src : src["Array"];
        if (srcArray.IsDummy && src.Value?.ValueType == AssetValueType.ByteArray) srcArray = src;
        // A packed source feeding an element-wise target is expanded to one element per byte: 3
        // source bytes give 3 children and an array size of 3.
        if (srcArray.Value is { ValueType: AssetValueType.ByteArray })
        {
            var bytes = srcArray.AsByteArray;
            var rebuilt = new List<AssetTypeValueField>(bytes.Length);
            foreach (var b in bytes)
            {
                var f = ValueBuilder.DefaultValueFieldFromArrayTemplate(dst);
                f.AsByte = b;
                rebuilt.Add(f);
            }
            dst.Children = rebuilt;
            dst.AsArray = new AssetTypeArrayInfo(rebuilt.Count);
            return;
        }

        int count = srcArray.Children.Count;
        var items = new List<AssetTypeValueField>(count);
        for (int i = 0; i < count; i++)
        {
            var child = i < dst.Children.Count ? dst.Children[i] : ValueBuilder.DefaultValueFieldFromArrayTemplate(dst);
            // Every element gets the same "[]" path, so Keep cannot single out one index.
            CopyField(child, srcArray.Children[i], path + "[]");
            items.Add(child);
        }
        dst.Children = items;
        // The size info is reset together with Children so the two agree.
        dst.AsArray = new AssetTypeArrayInfo(count);
    }

    /// <summary>
    /// A field counts as a reference only if its type name starts with "PPtr&lt;" and it has an
    /// m_PathID child.
    /// </summary>
    public static bool IsPPtr(AssetTypeValueField field) =>
        field.TypeName != null && field.TypeName.StartsWith("PPtr<") && !field["m_PathID"].IsDummy;

    /// <summary>
    /// Accepts a packed byte array, a wrapper whose "Array" child is packed, or an element-wise
    /// array, from which it gathers each element's byte. An empty array yields an empty result.
    /// </summary>
    public static byte[] ReadBytes(AssetTypeValueField field)
    {
        if (field.Value is { ValueType: AssetValueType.ByteArray }) return field.AsByteArray;
        var arr = field.Value is { ValueType: AssetValueType.Array } ? field : field["Array"];
        if (arr.Value is { ValueType: AssetValueType.ByteArray }) return arr.AsByteArray;
        var data = new byte[arr.Children.Count];
        for (int i = 0; i < data.Length; i++) data[i] = arr.Children[i].AsByte;
        return data;
    }

    /// <summary>
    /// Mirrors ReadBytes. Packed arrays take the bytes as given; otherwise the element list is
    /// rebuilt with one templated element per byte, and the size is updated to match.
    /// </summary>
    public static void WriteBytes(AssetTypeValueField field, byte[] bytes)
    {
        if (field.Value is { ValueType: AssetValueType.ByteArray })
        {
            field.AsByteArray = bytes;
            return;
        }
        var arr = field.Value is { ValueType: AssetValueType.Array } ? field : field["Array"];
        if (arr.Value is { ValueType: AssetValueType.ByteArray })
        {
            arr.AsByteArray = bytes;
            return;
        }
        var items = new List<AssetTypeValueField>(bytes.Length);
        foreach (var b in bytes)
        {
            var f = ValueBuilder.DefaultValueFieldFromArrayTemplate(arr);
            f.AsByte = b;
            items.Add(f);
        }
        arr.Children = items;
        arr.AsArray = new AssetTypeArrayInfo(items.Count);
    }

    /// <summary>
    /// Converts between value types. A string on either side is cloned outright, float and double
    /// targets go through double, and all other targets go through long. For example, 2.7 into an
    /// Int32 truncates to 2, and true becomes 1.
    /// </summary>
    static void SetScalar(AssetTypeValueField dst, AssetTypeValue src)
    {
        var value = src.AsObject;
        if (src.ValueType == AssetValueType.String || dst.Value.ValueType == AssetValueType.String)
        {
            dst.Value = src.Clone();
            return;
        }
        if (dst.Value.ValueType == AssetValueType.Float || dst.Value.ValueType == AssetValueType.Double)
        {
            double d = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            if (dst.Value.ValueType == AssetValueType.Float) dst.AsFloat = (float)d;
            else dst.AsDouble = d;
            return;
        }
        // A ulong is cast directly because Convert.ToInt64 throws for values above long.MaxValue.
        long n = value switch
        {
            ulong ul => (long)ul,
            bool b => b ? 1 : 0,
            float fl => (long)fl,
            double db => (long)db,
            _ => Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture),
        };
        // In an unchecked context these narrowing casts wrap, so 300 written into a UInt8 gives
        // 44.
        switch (dst.Value.ValueType)
        {
            case AssetValueType.Bool: dst.AsBool = n != 0; break;
            case AssetValueType.Int8: dst.AsSByte = (sbyte)n; break;
            case AssetValueType.UInt8: dst.AsByte = (byte)n; break;
            case AssetValueType.Int16: dst.AsShort = (short)n; break;
            case AssetValueType.UInt16: dst.AsUShort = (ushort)n; break;
            case AssetValueType.Int32: dst.AsInt = (int)n; break;
            case AssetValueType.UInt32: dst.AsUInt = (uint)n; break;
            case AssetValueType.Int64: dst.AsLong = n; break;
            case AssetValueType.UInt64: dst.AsULong = (ulong)n; break;
            default: dst.Value = src.Clone(); break;
        }
    }

    /// <summary>
    /// Resets the target while honouring Keep: references become 0/0, arrays and strings become
    /// empty, and numbers and bools become zero or false.
    /// </summary>
    public void Clear(AssetTypeValueField target) => ClearField(target, "");

    void ClearField(AssetTypeValueField f, string path)
    {
        if (path.Length > 0 && Keep.Contains(path)) return;
        if (IsPPtr(f)) { f["m_FileID"].AsInt = 0; f["m_PathID"].AsLong = 0; return; }
        // Arrays and byte arrays are reset here even when they have children, so their elements
        // are dropped rather than cleared one by one.
        if (f.Value != null && (f.Children.Count == 0 || f.Value.ValueType == AssetValueType.Array
            || f.Value.ValueType == AssetValueType.ByteArray))
        {
            switch (f.Value.ValueType)
            {
                case AssetValueType.ByteArray: f.AsByteArray = Array.Empty<byte>(); break;
                case AssetValueType.Array: f.Children = new List<AssetTypeValueField>(); f.AsArray = new AssetTypeArrayInfo(0); break;
                case AssetValueType.String: f.AsString = ""; break;
                case AssetValueType.Bool: f.AsBool = false; break;
                case AssetValueType.Float: f.AsFloat = 0; break;
                case AssetValueType.Double: f.AsDouble = 0; break;
                default:
                    // Zero is boxed as the CLR type that matches the value type, for example a
                    // ushort for UInt16.
                    f.Value = new AssetTypeValue(f.Value.ValueType, Convert.ChangeType(0, ClrType(f.Value.ValueType)));
                    break;
            }
            return;
        }
        foreach (var c in f.Children) ClearField(c, path.Length == 0 ? c.FieldName : path + "." + c.FieldName);
    }

    /// <summary>
    /// Any value type without an entry falls back to int.
    /// </summary>
    static Type ClrType(AssetValueType t) => t switch
    {
        AssetValueType.Int8 => typeof(sbyte),
        AssetValueType.UInt8 => typeof(byte),
        AssetValueType.Int16 => typeof(short),
        AssetValueType.UInt16 => typeof(ushort),
        AssetValueType.Int32 => typeof(int),
        AssetValueType.UInt32 => typeof(uint),
        AssetValueType.Int64 => typeof(long),
        AssetValueType.UInt64 => typeof(ulong),
        _ => typeof(int),
    };
}
