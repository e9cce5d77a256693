/*
 * Converts the first sample of an FSB5 sound bank with codec 15 (Vorbis) into 16-bit PCM WAV
 * bytes. BuildOgg adds the three Vorbis header packets: a generated identification header, a
 * generated comment header, and the setup header returned by the caller's CRC lookup. It then
 * wraps these and the bank's audio packets in Ogg pages through the nested OggWriter. NVorbis
 * decodes that Ogg stream to interleaved floats, which are trimmed or padded to the sample count
 * and passed to Wav.Write16.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UltrakillV1.Setup.Audio
{
    public static class FsbVorbisDecoder
    {
        /// <summary>Decode a Vorbis FSB5 bank to 16-bit PCM WAV bytes.</summary>
        public static byte[] DecodeToWav(byte[] fsbBytes, Func<uint, byte[]> setupHeaderByCrc)
        {
            var fsb = Fsb5.Parse(fsbBytes);
            if (fsb.Samples.Count == 0) throw new InvalidDataException("Empty sound bank");
            var sample = fsb.Samples[0];
            if (fsb.Codec != 15)
                throw new NotSupportedException("FSB codec " + fsb.Codec + " (only Vorbis is supported)");
            // The lookup returns setup header bytes for the sample's CRC. A null result becomes a
            // NotSupportedException.
            var setup = setupHeaderByCrc(sample.VorbisCrc);
            if (setup == null) throw new NotSupportedException(string.Format("No Vorbis setup header for CRC {0:X8}", sample.VorbisCrc));

            var packets = fsb.VorbisPackets(sample);
            var ogg = BuildOgg(packets, sample.Channels, sample.Frequency, setup, sample.SampleCount);
            var pcm = Decode(ogg, sample.Channels, sample.SampleCount);
            return Wav.Write16(pcm, sample.Channels, sample.Frequency);
        }

        private static float[] Decode(byte[] ogg, int channels, long sampleCount)
        {
            // The initial capacity is capped at 64M floats, so a large declared sample count
            // cannot force a huge allocation up front. The list still grows past the cap if
            // needed.
            var output = new List<float>((int)Math.Min(sampleCount * channels, 64 * 1024 * 1024));
            using (var reader = new NVorbis.VorbisReader(new MemoryStream(ogg), true))
            {
                var buf = new float[4096 * channels];
                int r;
                while ((r = reader.ReadSamples(buf, 0, buf.Length)) > 0)
                    for (int i = 0; i < r; i++) output.Add(buf[i]);
            }
            // Output is forced to exactly sampleCount * channels values. Extra decoded samples are
            // dropped, and a short decode is padded with silence; for example, 1000 stereo frames
            // need exactly 2000 floats.
            long want = sampleCount * channels;
            if (output.Count > want) output.RemoveRange((int)want, output.Count - (int)want);
            while (output.Count < want) output.Add(0);
            return output.ToArray();
        }

        /// <summary>Wrap an FSB-oriented Vorbis stream in a standard Ogg stream so it can be decoded.</summary>
        public static byte[] BuildOgg(List<byte[]> audioPackets, int channels, int rate, byte[] setup, long sampleCount)
        {
            uint serial = 0x56315631;
            var writer = new OggWriter(serial);
            // Page 0: vorbis identification header, alone, BOS.
            writer.WritePage(new List<byte[]> { IdentificationHeader(channels, rate) }, 0L, true, false);
            // Page 1: comment header + setup header, alone (setup may not share a page with audio).
            writer.WritePage(new List<byte[]> { CommentHeader(), setup }, 0L, false, false);
            // Audio pages (split to keep under 255 segments each).
            var cur = new List<byte[]>();
            // Counts the lacing values already on the current page, which may hold at most 255.
            int segs = 0;
            for (int i = 0; i < audioPackets.Count; i++)
            {
                // A packet needs length/255 + 1 lacing values because a length that is an exact
                // multiple of 255 ends with a 0 entry. A 510-byte packet takes 255, 255, 0, which
                // is 3.
                int need = audioPackets[i].Length / 255 + 1;
                // The page is flushed before it would exceed 255 segments. The cur.Count check
                // stops a single oversized packet from flushing an empty page; WritePage then
                // throws for that packet instead.
                if (cur.Count > 0 && segs + need > 255)
                {
                    // Intermediate pages get granule -1. Only the final page carries the total
                    // sample count.
                    writer.WritePage(cur, -1L, false, false);
                    cur = new List<byte[]>(); segs = 0;
                }
                cur.Add(audioPackets[i]); segs += need;
            }
            // This runs even when cur is empty, so a stream with no audio packets still ends with
            // an EOS page.
            writer.WritePage(cur, sampleCount, false, true); // final page
            return writer.ToArray();
        }

        private static byte[] IdentificationHeader(int channels, int rate)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((byte)1);                       // packet type
            bw.Write(Encoding.ASCII.GetBytes("vorbis"));
            bw.Write((uint)0);                       // version
            bw.Write((byte)channels);
            bw.Write(rate);                          // sample rate (e.g. 44100)
            bw.Write(0);                             // max bitrate
            bw.Write(0);                             // nominal bitrate
            bw.Write(0);                             // min bitrate
            bw.Write((byte)0xb8);                    // blocksizes 256/2048
            bw.Write((byte)1);                       // framing
            return ms.ToArray();
        }

        /// <summary>
        /// Writes a fixed vendor string and zero user comments. Lengths are little-endian 32-bit
        /// values from BinaryWriter.
        /// </summary>
        private static byte[] CommentHeader()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            var vendor = Encoding.ASCII.GetBytes("UltrakillV1 setup");
            bw.Write((byte)3);
            bw.Write(Encoding.ASCII.GetBytes("vorbis"));
            bw.Write(vendor.Length);
            bw.Write(vendor);
            bw.Write(0);    // user comment count
            bw.Write((byte)1); // framing
            return ms.ToArray();
        }

        /// <summary>Minimal Ogg (RFC 3533) page writer.</summary>
        private sealed class OggWriter
        {
            /// <summary>
            /// Lookup table for Crc, built on the first call and then reused by every writer.
            /// </summary>
            private static uint[] _table;
            private readonly MemoryStream _out = new MemoryStream();
            private readonly uint _serial;
            private uint _sequence;

            public OggWriter(uint serial) { _serial = serial; }

            public void WritePage(List<byte[]> packets, long granule, bool bos, bool eos)
            {
                var segTable = new List<byte>();
                var body = new MemoryStream();
                foreach (var packet in packets)
                {
                    int remaining = packet.Length;
                    // Each full 255-byte run gets a 255 entry. The remainder, which may be 0,
                    // marks the end of the packet.
                    while (remaining >= 255) { segTable.Add(255); remaining -= 255; }
                    segTable.Add((byte)remaining);
                    body.Write(packet, 0, packet.Length);
                }
                if (segTable.Count > 255) throw new InvalidDataException("Ogg page overflow");

                var header = new MemoryStream();
                var bw = new BinaryWriter(header);
                bw.Write(Encoding.ASCII.GetBytes("OggS"));
                bw.Write((byte)0);                      // version
                // Flag 0x02 marks the first page of the logical stream and 0x04 the last.
                bw.Write((byte)((bos ? 0x02 : 0) | (eos ? 0x04 : 0)));
                bw.Write(granule);
                bw.Write(_serial);
                // Pages are numbered 0, 1, 2… in the order they are written.
                bw.Write(_sequence++);
                bw.Write((uint)0);                      // CRC placeholder
                bw.Write((byte)segTable.Count);
                bw.Write(segTable.ToArray());

                var page = new byte[header.Length + body.Length];
                Buffer.BlockCopy(header.ToArray(), 0, page, 0, (int)header.Length);
                Buffer.BlockCopy(body.ToArray(), 0, page, (int)header.Length, (int)body.Length);
                uint crc = Crc(page);
                // The CRC is computed with its field still zero and then patched in little-endian
                // at offset 22, after 4+1+1+8+4+4 header bytes.
                page[22] = (byte)crc; page[23] = (byte)(crc >> 8);
                page[24] = (byte)(crc >> 16); page[25] = (byte)(crc >> 24);
                _out.Write(page, 0, page.Length);
            }

            public byte[] ToArray() { return _out.ToArray(); }

            // Ogg uses the MSB-first CRC-32 (poly 0x04C11DB7).
            private static uint Crc(byte[] data)
            {
                if (_table == null)
                {
                    var t = new uint[256];
                    for (uint i = 0; i < 256; i++)
                    {
                        uint r = i << 24;
                        for (int j = 0; j < 8; j++) r = ((r & 0x80000000u) != 0) ? (r << 1) ^ 0x04c11db7u : (r << 1);
                        t[i] = r;
                    }
                    _table = t;
                }
                uint crc = 0;
                // Table-driven, unreflected update with initial value 0 and no final XOR, as the
                // Ogg page checksum defines.
                foreach (var b in data) crc = (crc << 8) ^ _table[((crc >> 24) & 0xff) ^ b];
                return crc;
            }
        }
    }
}
