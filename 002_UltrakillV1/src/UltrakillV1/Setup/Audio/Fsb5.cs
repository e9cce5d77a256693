using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UltrakillV1.Setup.Audio
{
    /// <summary>
    /// FMOD FSB5 sound bank: the header, the packed sample headers with their extra chunks, and
    /// the sample data. Vorbis samples keep only the CRC of their setup header, not the header.
    /// </summary>
    public sealed class Fsb5
    {
        public sealed class Sample
        {
            public int Frequency, Channels;
            public long SampleCount;
            public uint VorbisCrc;
            internal int DataOffset, DataSize;
        }

        // Frequency index of the packed sample header; 8 is 44100.
        private static readonly int[] Frequencies = { 4000, 8000, 11000, 11025, 16000, 22050, 24000, 32000, 44100, 48000, 96000 };
        private static readonly int[] ChannelCounts = { 1, 2, 6, 8 };

        public readonly List<Sample> Samples = new List<Sample>();
        /// <summary>FMOD's sound format for every sample of the bank; 15 is Vorbis.</summary>
        public int Codec;
        private byte[] _data;

        public static Fsb5 Parse(byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "FSB5") throw new InvalidDataException("Not an FSB5 sound bank");
            uint version = r.ReadUInt32();
            int count = r.ReadInt32(), headersSize = r.ReadInt32(), namesSize = r.ReadInt32(), dataSize = r.ReadInt32();
            var fsb = new Fsb5 { Codec = r.ReadInt32(), _data = data };
            // Version 1 ends with flags and hashes at 0x3C; version 0 has one more field.
            int dataStart = (version == 0 ? 0x40 : 0x3C) + headersSize + namesSize;
            r.BaseStream.Position = version == 0 ? 0x40 : 0x3C;
            for (int i = 0; i < count; i++)
            {
                // Bit 0: extra chunks follow; bits 1-4 frequency index; 5-6 channels index; 7-33
                // data offset in 32-byte units; 34-63 sample count.
                ulong mode = r.ReadUInt64();
                var s = new Sample
                {
                    Frequency = Frequencies[(int)(mode >> 1) & 0xF],
                    Channels = ChannelCounts[(int)(mode >> 5) & 3],
                    DataOffset = (int)((mode >> 7) & 0x7FFFFFF) << 5,
                    SampleCount = (long)(mode >> 34)
                };
                bool more = (mode & 1) != 0;
                while (more)
                {
                    // Chunk word: bit 0 another chunk follows, bits 1-24 size, bits 25-31 type.
                    uint chunk = r.ReadUInt32();
                    more = (chunk & 1) != 0;
                    int size = (int)(chunk >> 1) & 0xFFFFFF;
                    long next = r.BaseStream.Position + size;
                    switch (chunk >> 25)
                    {
                        case 1: s.Channels = r.ReadByte(); break;
                        case 2: s.Frequency = r.ReadInt32(); break;
                        // Vorbis: the setup header's CRC, then a seek table that is not needed.
                        case 11: s.VorbisCrc = r.ReadUInt32(); break;
                    }
                    r.BaseStream.Position = next;
                }
                fsb.Samples.Add(s);
            }
            // Each sample's data runs to the next sample's offset, the last one to the data end.
            for (int i = 0; i < count; i++)
            {
                int end = i + 1 < count ? fsb.Samples[i + 1].DataOffset : dataSize;
                fsb.Samples[i].DataSize = end - fsb.Samples[i].DataOffset;
                fsb.Samples[i].DataOffset += dataStart;
            }
            return fsb;
        }

        /// <summary>
        /// The sample's Vorbis audio packets: each is prefixed by its 16-bit length, and a zero
        /// length (the padding to the next sample) ends them.
        /// </summary>
        public List<byte[]> VorbisPackets(Sample s)
        {
            var packets = new List<byte[]>();
            int pos = s.DataOffset, end = s.DataOffset + s.DataSize;
            while (pos + 2 <= end)
            {
                int length = _data[pos] | _data[pos + 1] << 8;
                if (length == 0) break;
                var packet = new byte[length];
                Buffer.BlockCopy(_data, pos + 2, packet, 0, length);
                packets.Add(packet);
                pos += 2 + length;
            }
            return packets;
        }
    }
}
