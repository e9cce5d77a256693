// Stand-in for the AssetsTools.NET package: serialized files (versions 9 to 22) with embedded type trees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetsTools.NET.Extra;

namespace AssetsTools.NET
{
    /// <summary>
    /// Parses a serialized file's header, types, object table, script types, externals and ref
    /// types. It keeps the raw metadata bytes before and after the object table. ToBytes then
    /// writes that metadata back around a rebuilt table, lays objects out at 8-byte steps and
    /// patches a fresh big-endian header at the start.
    /// </summary>
    public class AssetsFileExternal
    {
        /// <summary>For example archive:/CAB-x/CAB-x.</summary>
        public string PathName;
    }

    public class AssetsFileMetadata
    {
        public string UnityVersion;
        public List<AssetsFileExternal> Externals = new List<AssetsFileExternal>();
    }

    public class AssetFileInfo
    {
        public long PathId;
        /// <summary>Start of the object, relative to the file's data offset.</summary>
        public long ByteOffset;
        public uint ByteSize;
        /// <summary>The Unity class id.</summary>
        public int TypeId;
        internal int TypeIdOrIndex;
        internal ushort OldClassId;
        internal short ScriptTypeIndex;
        internal byte Stripped;
        internal byte[] NewData;

        public long GetAbsoluteByteOffset(AssetsFile file) => file.DataOffset + ByteOffset;

        /// <summary>The object is written from this field tree when its file is written.</summary>
        public void SetNewData(AssetTypeValueField field) => NewData = field.WriteToByteArray();
    }

    public class AssetsFile
    {
        public AssetsFileMetadata Metadata = new AssetsFileMetadata();
        public List<AssetFileInfo> AssetInfos = new List<AssetFileInfo>();
        public AssetsFileReader Reader;
        internal long DataOffset;
        uint _version;
        readonly List<(int ClassId, AssetTypeTemplateField Tree)> _types = new List<(int, AssetTypeTemplateField)>();
        readonly Dictionary<long, AssetFileInfo> _byPathId = new Dictionary<long, AssetFileInfo>();
        // The metadata before and after the object table, written back unchanged.
        byte[] _head, _tail;

        public void Read(AssetsFileReader reader)
        {
            Reader = reader;
            reader.BigEndian = true;
            reader.Position = 0;
            reader.ReadUInt32();
            reader.ReadUInt32();
            _version = reader.ReadUInt32();
            DataOffset = reader.ReadUInt32();
            if (_version < 9 || _version > 22) throw new NotSupportedException("Serialized file version " + _version);
            bool bigEndian = reader.ReadByte() != 0;
            reader.ReadBytes(3);
            if (_version >= 22)
            {
                reader.ReadUInt32();
                reader.ReadInt64();
                DataOffset = reader.ReadInt64();
                reader.ReadInt64();
            }
            // This stub throws on a big-endian file, while AssetsTools.NET reads it by switching
            // its reader's byte order.
            if (bigEndian) throw new NotSupportedException("Big-endian serialized file");
            reader.BigEndian = false;
            long headStart = reader.Position;

            Metadata.UnityVersion = reader.ReadNullTerminated();
            reader.ReadUInt32();
            bool typeTree = _version < 13 || reader.ReadBoolean();
            for (int n = reader.ReadInt32(); n > 0; n--) _types.Add(ReadType(typeTree, false));
            _head = Slice(headStart);

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                if (_version >= 14) reader.Align();
                var info = new AssetFileInfo
                {
                    PathId = _version >= 14 ? reader.ReadInt64() : reader.ReadInt32(),
                    ByteOffset = _version >= 22 ? reader.ReadInt64() : reader.ReadUInt32(),
                    ByteSize = reader.ReadUInt32(),
                    TypeIdOrIndex = reader.ReadInt32(),
                };
                if (_version < 16) info.OldClassId = reader.ReadUInt16();
                if (_version < 11) reader.ReadUInt16();
                if (_version >= 11 && _version < 17) info.ScriptTypeIndex = reader.ReadInt16();
                if (_version == 15 || _version == 16) info.Stripped = reader.ReadByte();
                info.TypeId = _version >= 16 ? _types[info.TypeIdOrIndex].ClassId : info.OldClassId;
                AssetInfos.Add(info);
                _byPathId[info.PathId] = info;
            }

            long tailStart = reader.Position;
            if (_version >= 11)
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    reader.ReadInt32();
                    if (_version >= 14) { reader.Align(); reader.ReadInt64(); }
                    else reader.ReadInt32();
                }
            for (int n = reader.ReadInt32(); n > 0; n--)
            {
                reader.ReadNullTerminated();
                reader.ReadBytes(20);
                Metadata.Externals.Add(new AssetsFileExternal { PathName = reader.ReadNullTerminated() });
            }
            if (_version >= 20)
                for (int n = reader.ReadInt32(); n > 0; n--) ReadType(typeTree, true);
            reader.ReadNullTerminated();
            _tail = Slice(tailStart);
        }

        byte[] Slice(long start)
        {
            long end = Reader.Position;
            Reader.Position = start;
            var bytes = Reader.ReadBytes((int)(end - start));
            return bytes;
        }

        (int ClassId, AssetTypeTemplateField Tree) ReadType(bool typeTree, bool isRef)
        {
            var r = Reader;
            int classId = r.ReadInt32();
            if (_version >= 16) r.ReadByte();
            short scriptIndex = _version >= 17 ? r.ReadInt16() : (short)-1;
            if (_version >= 13)
            {
                if ((isRef && scriptIndex >= 0) || (_version < 16 && classId < 0) || (_version >= 16 && classId == 114)) r.ReadBytes(16);
                r.ReadBytes(16);
            }
            AssetTypeTemplateField tree = null;
            if (typeTree)
            {
                if (_version < 12 && _version != 10) throw new NotSupportedException("Old type tree layout, version " + _version);
                tree = AssetTypeTemplateField.ReadBlob(r, _version >= 19);
                if (_version >= 21)
                {
                    if (isRef) { r.ReadNullTerminated(); r.ReadNullTerminated(); r.ReadNullTerminated(); }
                    else r.ReadBytes(4 * r.ReadInt32());
                }
            }
            return (classId, tree);
        }

        public AssetFileInfo GetAssetInfo(long pathId) => _byPathId.TryGetValue(pathId, out var info) ? info : null;

        public List<AssetFileInfo> GetAssetsOfType(AssetClassID type) => AssetInfos.Where(i => i.TypeId == (int)type).ToList();

        internal AssetTypeTemplateField TemplateOf(AssetFileInfo info)
        {
            var tree = _version >= 16 ? _types[info.TypeIdOrIndex].Tree
                : _types.FirstOrDefault(t => t.ClassId == info.TypeIdOrIndex).Tree;
            return tree ?? throw new NotSupportedException("No type tree for class " + info.TypeId);
        }

        internal byte[] ObjectBytes(AssetFileInfo info)
        {
            if (info.NewData != null) return info.NewData;
            lock (Reader)
            {
                Reader.Position = info.GetAbsoluteByteOffset(this);
                return Reader.ReadBytes((int)info.ByteSize);
            }
        }

        /// <summary>The file as it stands, objects given new data included, in its own version.</summary>
        internal byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var w = new AssetsFileWriter(stream);
            int headerSize = _version >= 22 ? 48 : 20;
            w.Write(new byte[headerSize]);
            w.Write(_head);
            w.Write(AssetInfos.Count);
            var objects = AssetInfos.Select(ObjectBytes).ToList();
            long at = 0;
            for (int i = 0; i < AssetInfos.Count; i++)
            {
                var info = AssetInfos[i];
                if (_version >= 14)
                {
                    w.Align();
                    w.Write(info.PathId);
                }
                else w.Write((int)info.PathId);
                if (_version >= 22) w.Write(at);
                else w.Write((uint)at);
                w.Write((uint)objects[i].Length);
                w.Write(info.TypeIdOrIndex);
                if (_version < 16) w.Write(info.OldClassId);
                if (_version < 11) w.Write((ushort)0);
                if (_version >= 11 && _version < 17) w.Write(info.ScriptTypeIndex);
                if (_version == 15 || _version == 16) w.Write(info.Stripped);
                at = (at + objects[i].Length + 7) & ~7L;
            }
            // The script types, externals and ref types go back as the bytes read. Changes to
            // Metadata.Externals or Metadata.UnityVersion are therefore not written, unlike
            // AssetsTools.NET, whose writer serializes the metadata from its fields.
            w.Write(_tail);
            long metadataSize = w.Position - headerSize;
            w.Align(16);
            long dataOffset = w.Position;
            foreach (var bytes in objects)
            {
                w.Write(bytes);
                w.Align(8);
            }
            long fileSize = w.Position;

            w.Position = 0;
            w.BigEndian = true;
            bool large = _version >= 22;
            w.Write(large ? 0u : (uint)metadataSize);
            w.Write(large ? 0u : (uint)fileSize);
            w.Write(_version);
            w.Write(large ? 0u : (uint)dataOffset);
            w.Write(0);
            if (large)
            {
                w.Write((uint)metadataSize);
                w.Write(fileSize);
                w.Write(dataOffset);
                w.Write(0L);
            }
            return stream.ToArray();
        }
    }
}
