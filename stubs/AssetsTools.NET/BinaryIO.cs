// Stand-in for the AssetsTools.NET package: reader and writer with Unity's byte order and alignment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// Reader and writer over BinaryReader and BinaryWriter. They reverse the bytes of 16-, 32- and
    /// 64-bit integers when BigEndian is set, while floats, doubles and single bytes pass through
    /// the base class unchanged. Align skips or pads to the next multiple of n.
    /// </summary>
    public class AssetsFileReader : BinaryReader
    {
        /// <summary>Bundle and serialized-file headers are big-endian; object data is not.</summary>
        public bool BigEndian;

        public AssetsFileReader(Stream stream) : base(stream) { }

        public long Position { get => BaseStream.Position; set => BaseStream.Position = value; }

        byte[] Ordered(int n)
        {
            var b = base.ReadBytes(n);
            if (b.Length < n) throw new EndOfStreamException();
            if (BigEndian) Array.Reverse(b);
            return b;
        }

        public override short ReadInt16() => BitConverter.ToInt16(Ordered(2), 0);
        public override ushort ReadUInt16() => BitConverter.ToUInt16(Ordered(2), 0);
        public override int ReadInt32() => BitConverter.ToInt32(Ordered(4), 0);
        public override uint ReadUInt32() => BitConverter.ToUInt32(Ordered(4), 0);
        public override long ReadInt64() => BitConverter.ToInt64(Ordered(8), 0);
        public override ulong ReadUInt64() => BitConverter.ToUInt64(Ordered(8), 0);

        public string ReadNullTerminated()
        {
            var bytes = new List<byte>();
            for (byte b; (b = ReadByte()) != 0;) bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>Skips to the next multiple of n counted from position start.</summary>
        public void Align(int n = 4, long start = 0) => Position = start + (Position - start + n - 1) / n * n;
    }

    public class AssetsFileWriter : BinaryWriter
    {
        public bool BigEndian;

        public AssetsFileWriter(string path) : base(File.Open(path, FileMode.Create, FileAccess.Write)) { }
        public AssetsFileWriter(Stream stream) : base(stream) { }

        public long Position { get => BaseStream.Position; set => BaseStream.Position = value; }

        void Ordered(byte[] b)
        {
            if (BigEndian) Array.Reverse(b);
            base.Write(b);
        }

        public override void Write(short value) => Ordered(BitConverter.GetBytes(value));
        public override void Write(ushort value) => Ordered(BitConverter.GetBytes(value));
        public override void Write(int value) => Ordered(BitConverter.GetBytes(value));
        public override void Write(uint value) => Ordered(BitConverter.GetBytes(value));
        public override void Write(long value) => Ordered(BitConverter.GetBytes(value));
        public override void Write(ulong value) => Ordered(BitConverter.GetBytes(value));

        public void WriteNullTerminated(string text)
        {
            base.Write(Encoding.UTF8.GetBytes(text));
            base.Write((byte)0);
        }

        public void Align(int n = 4)
        {
            while (Position % n != 0) base.Write((byte)0);
        }
    }
}
