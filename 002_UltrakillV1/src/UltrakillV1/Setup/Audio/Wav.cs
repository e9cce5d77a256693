/*
 * Serializes interleaved float samples as a PCM WAV with a 44-byte header and 16-bit little-endian
 * samples.
 */
using System;
using System.IO;
using System.Text;

namespace UltrakillV1.Setup.Audio
{
    public static class Wav
    {
        public static byte[] Write16(float[] interleaved, int channels, int rate)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            int dataSize = interleaved.Length * 2;
            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: "WAVE" (4), the fmt chunk (8+16)
            // and the data chunk header (8), which is 36 plus the sample bytes.
            bw.Write(36 + dataSize);
            bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            bw.Write(16);
            bw.Write((short)1);
            bw.Write((short)channels);
            bw.Write(rate);
            // Byte rate; for example, 44100 Hz stereo gives 176400.
            bw.Write(rate * channels * 2);
            bw.Write((short)(channels * 2));
            bw.Write((short)16);
            bw.Write(Encoding.ASCII.GetBytes("data"));
            bw.Write(dataSize);
            for (int i = 0; i < interleaved.Length; i++)
            {
                float s = interleaved[i];
                // Clamping keeps the scaled value within short range. 1.0 maps to 32767 and -1.0
                // to -32767.
                if (s < -1f) s = -1f; else if (s > 1f) s = 1f;
                bw.Write((short)Math.Round(s * 32767f));
            }
            return ms.ToArray();
        }
    }
}
