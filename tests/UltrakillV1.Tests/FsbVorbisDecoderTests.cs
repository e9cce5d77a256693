/*
 * Checks FsbVorbisDecoder against a bank built in the test from a real Ogg Vorbis file. Bank
 * splits the Ogg pages into packets, stores the audio packets as FSB sample data and returns the
 * setup header outside the bank, so the decoder can get it only through the CRC lookup it is
 * given. One test decodes to WAV and checks the header and that the audio is loud; the other
 * checks the errors for an unhandled codec and for a lookup that returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UltrakillV1.Setup.Audio;
using Xunit;

namespace UltrakillV1.Tests
{
    public class FsbVorbisDecoderTests
    {
        /// <summary>
        /// CRC written into the Vorbis chunk; the tests' lookups compare against it.
        /// </summary>
        private const uint Crc = 0x1234ABCD;

        // A 0.1 s mono 44.1 kHz tone made once with oggenc -q 1 (blocksizes 256/2048, as the
        // decoder's identification header gives).
        private static readonly byte[] Ogg = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "tone.ogg"));

        /// <summary>
        /// Takes the Ogg stream's packets apart and writes them as a one-sample FSB5 bank: the
        /// setup header is left out (only its CRC is in the Vorbis chunk), the frequency comes
        /// through an override chunk.
        /// </summary>
        internal static (byte[] Bank, byte[] Setup, long Samples) Bank(int codec)
        {
            var packets = new List<byte[]>();
            var current = new MemoryStream();
            long granule = 0;
            // Walks Ogg pages: byte 26 holds the segment count, lacing values follow at 27, and
            // the granule position at 6 is kept, so after the last page it holds the stream's
            // sample count.
            for (int pos = 0; pos < Ogg.Length;)
            {
                int segments = Ogg[pos + 26], body = pos + 27 + segments;
                granule = BitConverter.ToInt64(Ogg, pos + 6);
                for (int i = 0; i < segments; i++)
                {
                    int lace = Ogg[pos + 27 + i];
                    current.Write(Ogg, body, lace);
                    body += lace;
                    // A lacing value under 255 ends a packet; a packet that runs on past a page
                    // keeps growing in current.
                    if (lace < 255) { packets.Add(current.ToArray()); current = new MemoryStream(); }
                }
                pos = body;
            }
            var data = new MemoryStream();
            // Skips the three Vorbis header packets; each audio packet is stored behind its 16-bit
            // length.
            foreach (var p in packets.Skip(3)) { data.Write(BitConverter.GetBytes((ushort)p.Length)); data.Write(p); }
            // Zero-pads the data to a multiple of 32 bytes.
            data.SetLength((data.Length + 31) / 32 * 32);

            var headers = new BinaryWriter(new MemoryStream());
            // Extra chunks follow; frequency index 0 (4000 Hz) overridden below; mono; offset 0.
            headers.Write(1UL | (ulong)granule << 34);
            // Two chunks, each a word with a type, a length of 4 and, on the first only, the bit
            // saying another follows, then its 4-byte value: 44100 Hz, then the CRC.
            headers.Write(1u | 2u << 25 | 4u << 1); headers.Write(44100);
            headers.Write(11u << 25 | 4u << 1); headers.Write(Crc);
            var bank = new BinaryWriter(new MemoryStream());
            bank.Write(Encoding.ASCII.GetBytes("FSB5"));
            bank.Write(1); bank.Write(1); bank.Write((int)headers.BaseStream.Length); bank.Write(0); bank.Write((int)data.Length);
            bank.Write(codec);
            // Zeros up to 0x3C, where the sample headers begin.
            bank.Write(new byte[0x3C - 0x1C]);
            bank.Write(((MemoryStream)headers.BaseStream).ToArray());
            bank.Write(data.ToArray());
            // packets[2] is the setup header, returned apart since the bank leaves it out.
            return (((MemoryStream)bank.BaseStream).ToArray(), packets[2], granule);
        }

        [Fact]
        public void DecodesTheFirstSampleToWav()
        {
            // Codec 15, with a lookup that returns the setup header only for the right CRC.
            var (bank, setup, samples) = Bank(15);
            byte[] wav = FsbVorbisDecoder.DecodeToWav(bank, crc => crc == Crc ? setup : null);

            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(wav, 8, 4));
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
            // 0.1 s at 44100 Hz is 4410 samples; as 16-bit mono each takes 2 bytes, so 8820 data
            // bytes follow the 44-byte header.
            Assert.Equal(4410, samples);
            Assert.Equal(samples * 2, BitConverter.ToInt32(wav, 40));
            Assert.Equal(44 + samples * 2, wav.Length);
            int loudest = 0;
            for (int i = 44; i < wav.Length; i += 2) loudest = Math.Max(loudest, Math.Abs((int)BitConverter.ToInt16(wav, i)));
            // A peak above 4000 shows a tone was decoded, not silence.
            Assert.True(loudest > 4000, "peak " + loudest);
        }

        [Fact]
        public void RefusesOtherCodecsAndAMissingSetupHeader()
        {
            bool looked = false;
            // Codec 2 is refused before the lookup runs, and the message names the codec.
            var pcm = Assert.Throws<NotSupportedException>(() => FsbVorbisDecoder.DecodeToWav(Bank(2).Bank, crc => { looked = true; return null; }));
            Assert.Contains("FSB codec 2", pcm.Message);
            Assert.False(looked);

            // With no setup header for the CRC, the message shows the CRC in hex.
            var missing = Assert.Throws<NotSupportedException>(() => FsbVorbisDecoder.DecodeToWav(Bank(15).Bank, crc => null));
            Assert.Contains("1234ABCD", missing.Message);
        }
    }
}
