/*
 * Gives per-channel, per-vertex float access to a Unity mesh's packed vertex bytes. The
 * constructor reads the channel table and takes each stream's stride from the farthest-reaching
 * channel in it. It then lays the streams out one after another at 16-byte-aligned offsets and
 * takes the raw bytes. Get and Set build a byte address from the stream offset, stride, channel
 * offset and component size, then convert to or from the channel's format. RequiredSize is the
 * byte length that this layout needs.
 */
using System;
using System.Collections.Generic;
using AssetsTools.NET;

namespace UltrakillV1.Setup.Unity;

public sealed class MeshVertexData
{
    /// <summary>
    /// Indices into Channels, for use with Has, Dimension, Get and Set.
    /// </summary>
    public const int Position = 0, Normal = 1, Tangent = 2, Color = 3, UV0 = 4;
    public const int BlendWeight = 12, BlendIndices = 13;

    public readonly int VertexCount;
    public readonly Channel[] Channels;
    public readonly int[] StreamOffset;
    public readonly int[] StreamStride;
    /// <summary>
    /// Get and Set work on this array directly, so an array shorter than RequiredSize throws on
    /// access past its end.
    /// </summary>
    public byte[] Data;

    /// <summary>
    /// A dimension of 0 marks the channel as absent, and its stream and offset then play no part in
    /// the layout.
    /// </summary>
    public struct Channel { public int Stream, Offset, Format, Dimension; public bool Present => Dimension > 0; }

    public MeshVertexData(AssetTypeValueField vertexData)
    {
        VertexCount = (int)vertexData["m_VertexCount"].AsUInt;
        var channels = new List<Channel>();
        foreach (var c in vertexData["m_Channels"]["Array"].Children)
            channels.Add(new Channel
            {
                Stream = c["stream"].AsByte, Offset = c["offset"].AsByte,
                Format = c["format"].AsByte, Dimension = c["dimension"].AsByte & 0x0F,
            });
        Channels = channels.ToArray();

        int streams = 0;
        // The stream count is one past the highest stream of any present channel. With no present
        // channels it is 0, and RequiredSize is then 0.
        foreach (var c in Channels) if (c.Present) streams = Math.Max(streams, c.Stream + 1);
        StreamStride = new int[streams];
        StreamOffset = new int[streams];
        // A stream's stride is the farthest byte any of its channels reaches. Position at offset 0
        // and normal at offset 12, each three floats, give max(12, 24) = 24.
        foreach (var c in Channels)
            if (c.Present) StreamStride[c.Stream] = Math.Max(StreamStride[c.Stream],
                c.Offset + FormatSize(c.Format) * c.Dimension);
        int at = 0;
        for (int s = 0; s < streams; s++)
        {
            // Rounds up to a multiple of 16, so a stream after one that ends at byte 72 starts at
            // 80.
            at = (at + 15) & ~15;
            StreamOffset[s] = at;
            at += StreamStride[s] * VertexCount;
        }
        Data = FieldCopier.ReadBytes(vertexData["m_DataSize"]);
    }

    /// <summary>
    /// The end of the farthest stream: one stream of stride 24 over 10 vertices needs 240 bytes.
    /// </summary>
    public int RequiredSize
    {
        get
        {
            int size = 0;
            for (int s = 0; s < StreamStride.Length; s++)
                size = Math.Max(size, StreamOffset[s] + StreamStride[s] * VertexCount);
            return size;
        }
    }

    /// <summary>
    /// Channel indices at or past the channel count report absent instead of throwing.
    /// </summary>
    public bool Has(int channel) => channel < Channels.Length && Channels[channel].Present;
    public int Dimension(int channel) => Has(channel) ? Channels[channel].Dimension : 0;

    public static int FormatSize(int format) => format switch
    {
        0 or 10 or 11 => 4, // Float, UInt32, SInt32
        1 or 4 or 5 or 8 or 9 => 2, // Float16, UNorm16, SNorm16, UInt16, SInt16
        _ => 1, // UNorm8, SNorm8, UInt8, SInt8
    };

    /// <summary>
    /// Stream offset 0, stride 24, vertex 2, channel offset 12 and float component 1 give 0 + 48 +
    /// 12 + 4 = 64.
    /// </summary>
    int Address(int channel, int vertex, int component)
    {
        var c = Channels[channel];
        return StreamOffset[c.Stream] + StreamStride[c.Stream] * vertex + c.Offset + FormatSize(c.Format) * component;
    }

    /// <summary>
    /// Normalized formats map to [0,1] or [-1,1], and the signed ones clamp their lowest code to
    /// -1. Integer formats return the raw value as a float. Unknown format numbers throw.
    /// </summary>
    public float Get(int channel, int vertex, int component)
    {
        var c = Channels[channel];
        int at = Address(channel, vertex, component);
        return c.Format switch
        {
            0 => BitConverter.ToSingle(Data, at),
            1 => HalfToFloat(BitConverter.ToUInt16(Data, at)),
            2 => Data[at] / 255f,
            3 => Math.Max(unchecked((sbyte)Data[at]) / 127f, -1f),
            4 => BitConverter.ToUInt16(Data, at) / 65535f,
            5 => Math.Max(BitConverter.ToInt16(Data, at) / 32767f, -1f),
            6 => Data[at],
            7 => unchecked((sbyte)Data[at]),
            8 => BitConverter.ToUInt16(Data, at),
            9 => BitConverter.ToInt16(Data, at),
            10 => BitConverter.ToUInt32(Data, at),
            11 => BitConverter.ToInt32(Data, at),
            _ => throw new NotSupportedException("Vertex format " + c.Format),
        };
    }

    /// <summary>
    /// Normalized formats clamp, then round to even: 0.5 into format 2 stores round(127.5) = 128.
    /// Integer formats truncate through a plain cast.
    /// </summary>
    public void Set(int channel, int vertex, int component, float value)
    {
        var c = Channels[channel];
        int at = Address(channel, vertex, component);
        switch (c.Format)
        {
            case 0: WriteBytes(BitConverter.GetBytes(value), at); break;
            case 1: WriteBytes(BitConverter.GetBytes(FloatToHalf(value)), at); break;
            case 2: Data[at] = (byte)Math.Round(Clamp(value, 0, 1) * 255); break;
            case 3: Data[at] = unchecked((byte)(sbyte)Math.Round(Clamp(value, -1, 1) * 127)); break;
            case 4: WriteBytes(BitConverter.GetBytes((ushort)Math.Round(Clamp(value, 0, 1) * 65535)), at); break;
            case 5: WriteBytes(BitConverter.GetBytes((short)Math.Round(Clamp(value, -1, 1) * 32767)), at); break;
            case 6: Data[at] = (byte)value; break;
            case 7: Data[at] = unchecked((byte)(sbyte)value); break;
            case 8: WriteBytes(BitConverter.GetBytes((ushort)value), at); break;
            case 9: WriteBytes(BitConverter.GetBytes((short)value), at); break;
            case 10: WriteBytes(BitConverter.GetBytes((uint)value), at); break;
            case 11: WriteBytes(BitConverter.GetBytes((int)value), at); break;
            default: throw new NotSupportedException("Vertex format " + c.Format);
        }
    }

    /// <summary>
    /// BitConverter uses the machine's byte order, the same order Get reads with.
    /// </summary>
    void WriteBytes(byte[] bytes, int at) => Buffer.BlockCopy(bytes, 0, Data, at, bytes.Length);

    static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;

    public static float HalfToFloat(ushort h)
    {
        // Exponent 0 gives subnormals and exponent 31 gives infinity or NaN. For example, 0x3C00
        // has exponent 15 and mantissa 0, which is 1.0.
        int sign = h >> 15 & 1, exp = h >> 10 & 0x1F, mant = h & 0x3FF;
        float v = exp == 0 ? (float)(mant / 1024.0 * Math.Pow(2, -14))
            : exp == 31 ? (mant == 0 ? float.PositiveInfinity : float.NaN)
            : (float)((1.0 + mant / 1024.0) * Math.Pow(2, exp - 15));
        return sign == 1 ? -v : v;
    }

    public static ushort FloatToHalf(float f)
    {
        int bits = BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
        // Rebiases the exponent from 127 to 15 and keeps the top 10 mantissa bits by truncation,
        // so 1.0f gives 15 << 10 = 0x3C00.
        int sign = bits >> 16 & 0x8000, exp = (bits >> 23 & 0xFF) - 127 + 15, mant = bits & 0x7FFFFF;
        // Values too small for a normal half become a signed zero. Values too large, including
        // infinity and NaN, become a signed infinity.
        if (exp <= 0) return (ushort)sign;
        if (exp >= 31) return (ushort)(sign | 0x7C00);
        return (ushort)(sign | exp << 10 | mant >> 13);
    }
}
