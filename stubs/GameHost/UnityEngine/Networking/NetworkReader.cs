// Stand-in for Unity's engine (UnityEngine.Networking): NetworkReader reading back what NetworkWriter wrote; objects found by netId in this process.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer ?? new byte[0], false), Encoding.UTF8); }

        public byte ReadByte() => r.ReadByte();
        public bool ReadBoolean() => r.ReadBoolean();
        public int ReadInt32() => r.ReadInt32();
        public float ReadSingle() => r.ReadSingle();
        /// <summary>
        /// Reads seven bits per byte, low group first, while the top bit is set. UNET's own packed
        /// form differs, so only this stub's bytes read back.
        /// </summary>
        public uint ReadPackedUInt32()
        {
            uint value = 0; int shift = 0; byte b;
            do { b = r.ReadByte(); value |= (uint)(b & 0x7F) << shift; shift += 7; } while ((b & 0x80) != 0);
            return value;
        }
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
    }
}
