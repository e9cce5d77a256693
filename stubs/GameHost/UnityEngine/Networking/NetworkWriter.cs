// Stand-in for Unity's engine (UnityEngine.Networking): NetworkWriter really serializing into a byte buffer (little-endian, as UNET).
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8, true); }

        public byte[] ToArray() => stream.ToArray();

        public void Write(byte value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        /// <summary>
        /// For example, 300 is written as 0xAC then 0x02. Real UNET writes it as 241 then 60, so
        /// these bytes don't match its format.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80) { w.Write((byte)(value | 0x80)); value >>= 7; }
            w.Write((byte)value);
        }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
    }
}
