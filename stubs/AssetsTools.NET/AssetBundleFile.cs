// Stand-in for the AssetsTools.NET package: UnityFS bundles, uncompressed or LZ4/LZ4HC blocks.
using System;
using System.Collections.Generic;
using System.IO;
using K4os.Compression.LZ4;

namespace AssetsTools.NET
{
    public enum AssetBundleCompressionType { None, LZMA, LZ4 }

    public class AssetBundleBlockInfo
    {
        public uint DecompressedSize, CompressedSize;
        public ushort Flags;
    }

    public class AssetBundleDirectoryInfo
    {
        public long Offset, DecompressedSize;
        /// <summary>Bit 2 marks a serialized file.</summary>
        public uint Flags;
        public string Name;
        internal AssetsFile Replacement;

        /// <summary>The entry is written from this file's current state when the bundle is written.</summary>
        public void SetNewData(AssetsFile file) => Replacement = file;
    }

    public class AssetBundleBlockAndDirInfo
    {
        public List<AssetBundleBlockInfo> BlockInfos = new List<AssetBundleBlockInfo>();
        public List<AssetBundleDirectoryInfo> DirectoryInfos = new List<AssetBundleDirectoryInfo>();
    }

    public class AssetBundleFile
    {
        const int BlockSize = 0x20000;
        public AssetsFileReader Reader;
        /// <summary>The entries' decompressed bytes, laid out as the directory's offsets say.</summary>
        public AssetsFileReader DataReader;
        public AssetBundleBlockAndDirInfo BlockAndDirInfo;
        uint _version;
        string _engineVersion, _engineRevision;

        public void Read(AssetsFileReader reader)
        {
            Reader = reader;
            reader.BigEndian = true;
            reader.Position = 0;
            if (reader.ReadNullTerminated() != "UnityFS") throw new NotSupportedException("Not a UnityFS bundle");
            _version = reader.ReadUInt32();
            _engineVersion = reader.ReadNullTerminated();
            _engineRevision = reader.ReadNullTerminated();
            reader.ReadInt64();
            int packedInfo = reader.ReadInt32(), infoSize = reader.ReadInt32();
            uint flags = reader.ReadUInt32();
            if (_version >= 7) reader.Align(16);
            else if (_engineRevision.StartsWith("2019.4") && (flags & 0x3F) != 0)
            {
                // Some 2019.4 builds pad a format 6 header as format 7 does; only zeros count as padding.
                long at = reader.Position;
                if (Array.Exists(reader.ReadBytes((int)((16 - at % 16) % 16)), b => b != 0)) reader.Position = at;
            }
            long dataStart = reader.Position;
            bool infoAtEnd = (flags & 0x80) != 0;
            if (infoAtEnd) reader.Position = reader.BaseStream.Length - packedInfo;
            var info = Decompress(reader.ReadBytes(packedInfo), infoSize, flags & 0x3F);
            if (!infoAtEnd) dataStart = reader.Position;
            if ((flags & 0x200) != 0) dataStart = (dataStart + 15) & ~15L;

            var r = new AssetsFileReader(new MemoryStream(info)) { BigEndian = true };
            BlockAndDirInfo = new AssetBundleBlockAndDirInfo();
            r.ReadBytes(16);
            for (int n = r.ReadInt32(); n > 0; n--)
                BlockAndDirInfo.BlockInfos.Add(new AssetBundleBlockInfo
                    { DecompressedSize = r.ReadUInt32(), CompressedSize = r.ReadUInt32(), Flags = r.ReadUInt16() });
            for (int n = r.ReadInt32(); n > 0; n--)
                BlockAndDirInfo.DirectoryInfos.Add(new AssetBundleDirectoryInfo
                    { Offset = r.ReadInt64(), DecompressedSize = r.ReadInt64(), Flags = r.ReadUInt32(), Name = r.ReadNullTerminated() });

            var data = new MemoryStream();
            reader.Position = dataStart;
            foreach (var block in BlockAndDirInfo.BlockInfos)
            {
                var bytes = Decompress(reader.ReadBytes((int)block.CompressedSize), (int)block.DecompressedSize, block.Flags & 0x3Fu);
                data.Write(bytes, 0, bytes.Length);
            }
            data.Position = 0;
            DataReader = new AssetsFileReader(data);
        }

        static byte[] Decompress(byte[] packed, int size, uint compression)
        {
            switch (compression)
            {
                case 0: return packed;
                case 2:
                case 3:
                    var bytes = new byte[size];
                    if (LZ4Codec.Decode(packed, 0, packed.Length, bytes, 0, size) != size)
                        throw new InvalidDataException("Damaged LZ4 block");
                    return bytes;
                // LZMA blocks and LZMA block info throw in this stub, while AssetsTools.NET itself
                // can decompress LZMA bundles.
                default: throw new NotSupportedException("Bundle compression " + compression + " (LZMA) is not supported");
            }
        }

        public bool IsAssetsFile(int index) => (BlockAndDirInfo.DirectoryInfos[index].Flags & 4) != 0;
        public string GetFileName(int index) => BlockAndDirInfo.DirectoryInfos[index].Name;
        public int GetFileIndex(string name) => BlockAndDirInfo.DirectoryInfos.FindIndex(d => d.Name == name);

        public void GetFileRange(int index, out long offset, out long length)
        {
            offset = BlockAndDirInfo.DirectoryInfos[index].Offset;
            length = BlockAndDirInfo.DirectoryInfos[index].DecompressedSize;
        }

        internal byte[] Entry(AssetBundleDirectoryInfo dir)
        {
            lock (DataReader)
            {
                DataReader.Position = dir.Offset;
                return DataReader.ReadBytes((int)dir.DecompressedSize);
            }
        }

        /// <summary>Writes the bundle uncompressed, with entries given new data taken from their files.</summary>
        public void Write(AssetsFileWriter writer, long filePos = 0)
        {
            var data = new MemoryStream();
            var dirs = new List<AssetBundleDirectoryInfo>();
            foreach (var dir in BlockAndDirInfo.DirectoryInfos)
            {
                var bytes = dir.Replacement != null ? dir.Replacement.ToBytes() : Entry(dir);
                dirs.Add(new AssetBundleDirectoryInfo { Offset = data.Length, DecompressedSize = bytes.Length, Flags = dir.Flags, Name = dir.Name });
                data.Write(bytes, 0, bytes.Length);
            }
            WriteBundle(writer, filePos, dirs, data.ToArray(), false);
        }

        public void Pack(AssetsFileWriter writer, AssetBundleCompressionType compression)
        {
            // Packing with LZMA throws in this stub, while AssetsTools.NET itself can pack bundles
            // with LZMA.
            if (compression == AssetBundleCompressionType.LZMA) throw new NotSupportedException("LZMA packing is not supported");
            var data = new byte[DataReader.BaseStream.Length];
            lock (DataReader)
            {
                DataReader.Position = 0;
                DataReader.Read(data, 0, data.Length);
            }
            WriteBundle(writer, 0, BlockAndDirInfo.DirectoryInfos, data, compression == AssetBundleCompressionType.LZ4);
        }

        void WriteBundle(AssetsFileWriter writer, long filePos, List<AssetBundleDirectoryInfo> dirs, byte[] data, bool lz4)
        {
            var infoStream = new MemoryStream();
            var info = new AssetsFileWriter(infoStream) { BigEndian = true };
            var body = new MemoryStream();
            info.Write(new byte[16]);
            info.Write((data.Length + BlockSize - 1) / BlockSize);
            for (int at = 0; at < data.Length; at += BlockSize)
            {
                int size = Math.Min(BlockSize, data.Length - at);
                var block = new byte[size];
                Buffer.BlockCopy(data, at, block, 0, size);
                var packed = lz4 ? Lz4(block) : block;
                // A block LZ4 does not shrink is stored as it is.
                if (packed.Length >= size) packed = block;
                info.Write((uint)size);
                info.Write((uint)packed.Length);
                info.Write((ushort)(packed == block ? 0 : 3));
                body.Write(packed, 0, packed.Length);
            }
            info.Write(dirs.Count);
            foreach (var dir in dirs)
            {
                info.Write(dir.Offset);
                info.Write(dir.DecompressedSize);
                info.Write(dir.Flags);
                info.WriteNullTerminated(dir.Name);
            }
            var plainInfo = infoStream.ToArray();
            var packedInfo = lz4 ? Lz4(plainInfo) : plainInfo;

            writer.BigEndian = true;
            writer.WriteNullTerminated("UnityFS");
            writer.Write(_version);
            writer.WriteNullTerminated(_engineVersion);
            writer.WriteNullTerminated(_engineRevision);
            long sizeAt = writer.Position;
            writer.Write(0L);
            writer.Write((uint)packedInfo.Length);
            writer.Write((uint)plainInfo.Length);
            // Block and directory info combined, right after the header.
            writer.Write((uint)(0x40 | (lz4 ? 3 : 0)));
            if (_version >= 7) writer.Align(16);
            writer.Write(packedInfo);
            body.Position = 0;
            body.CopyTo(writer.BaseStream);
            long end = writer.Position;
            writer.Position = sizeAt;
            writer.Write(end - filePos);
            writer.Position = end;
            writer.Flush();
        }

        static byte[] Lz4(byte[] bytes)
        {
            var packed = new byte[LZ4Codec.MaximumOutputSize(bytes.Length)];
            int n = LZ4Codec.Encode(bytes, 0, bytes.Length, packed, 0, packed.Length, LZ4Level.L09_HC);
            Array.Resize(ref packed, n);
            return packed;
        }

        public void Close()
        {
            Reader?.Close();
            DataReader?.Close();
        }
    }
}
