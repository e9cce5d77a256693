// Stand-in for the AssetsTools.NET package: object values read and written through their type tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace AssetsTools.NET
{
    /// <summary>
    /// Holds one object's values as a tree that mirrors its template. Read walks the template and
    /// the bytes together, and WriteToByteArray walks the same shape back out, padding wherever the
    /// template is aligned. Setters keep the value as given, and the typed getters convert it when
    /// read or written.
    /// </summary>
    public class AssetTypeArrayInfo
    {
        public int size;
        public AssetTypeArrayInfo(int size) { this.size = size; }
    }

    public class AssetTypeValue
    {
        object _value;
        public AssetValueType ValueType { get; set; }

        public AssetTypeValue(AssetValueType type, object value) { ValueType = type; _value = value; }
        /// <summary>Raw bytes, kept as they are also for a string.</summary>
        public AssetTypeValue(byte[] value, bool asString) : this(asString ? AssetValueType.String : AssetValueType.ByteArray, value) { }

        public object AsObject => _value;
        internal void Set(object value) => _value = value;
        public AssetTypeValue Clone() => new AssetTypeValue(ValueType, _value is byte[] b ? (byte[])b.Clone() : _value);
    }

    /// <summary>
    /// Composite nodes hold children and no value; arrays hold their elements as children; strings
    /// and byte arrays hold their bytes; setters store the value as given and the writer converts it
    /// to the type tree's type. A missing child reads as a dummy field of zero values.
    /// </summary>
    public class AssetTypeValueField
    {
        public AssetTypeTemplateField TemplateField;
        public AssetTypeValue Value { get; set; }
        public List<AssetTypeValueField> Children { get; set; } = new List<AssetTypeValueField>();
        public bool IsDummy { get; private set; }
        public string FieldName => TemplateField?.Name;
        public string TypeName => TemplateField?.Type;

        public AssetTypeValueField this[string name]
        {
            get
            {
                foreach (var child in Children) if (child.FieldName == name) return child;
                // Each missing child gives a new dummy with no template and no value, so its
                // getters yield zero, an empty string or an empty array. AssetsTools.NET returns
                // one shared dummy field instead.
                return new AssetTypeValueField { IsDummy = true };
            }
        }

        object Raw => Value?.AsObject;

        void Set(object value)
        {
            if (Value == null) Value = new AssetTypeValue(TemplateField?.ValueType ?? AssetValueType.None, value);
            else Value.Set(value);
        }

        public bool AsBool { get => Long(Raw) != 0; set => Set(value); }
        public sbyte AsSByte { get => unchecked((sbyte)Long(Raw)); set => Set(value); }
        public byte AsByte { get => unchecked((byte)Long(Raw)); set => Set(value); }
        public short AsShort { get => unchecked((short)Long(Raw)); set => Set(value); }
        public ushort AsUShort { get => unchecked((ushort)Long(Raw)); set => Set(value); }
        public int AsInt { get => unchecked((int)Long(Raw)); set => Set(value); }
        public uint AsUInt { get => unchecked((uint)Long(Raw)); set => Set(value); }
        public long AsLong { get => Long(Raw); set => Set(value); }
        public ulong AsULong { get => Raw is ulong u ? u : unchecked((ulong)Long(Raw)); set => Set(value); }
        public float AsFloat { get => (float)Double(Raw); set => Set(value); }
        public double AsDouble { get => Double(Raw); set => Set(value); }
        public string AsString
        {
            get => Raw is byte[] b ? Encoding.UTF8.GetString(b) : Raw?.ToString() ?? "";
            set => Set(Encoding.UTF8.GetBytes(value));
        }
        public byte[] AsByteArray { get => Raw as byte[] ?? Array.Empty<byte>(); set => Set(value); }
        /// <summary>
        /// Here AsArray can only be set, unlike AssetsTools.NET, which also lets it be read. Write
        /// ignores the stored size and takes an array's count from Children.Count.
        /// </summary>
        public AssetTypeArrayInfo AsArray { set => Set(value); }

        static long Long(object v) => v switch
        {
            null => 0,
            bool b => b ? 1 : 0,
            ulong u => unchecked((long)u),
            float f => (long)f,
            double d => (long)d,
            IConvertible c => c.ToInt64(CultureInfo.InvariantCulture),
            _ => 0,
        };

        static double Double(object v) => v switch
        {
            null => 0,
            bool b => b ? 1 : 0,
            IConvertible c => c.ToDouble(CultureInfo.InvariantCulture),
            _ => 0,
        };

        /// <summary>Reads one object's bytes; alignment counts from the object's start.</summary>
        internal static AssetTypeValueField Read(AssetTypeTemplateField t, AssetsFileReader r)
        {
            var f = new AssetTypeValueField { TemplateField = t };
            if (t.IsArray)
            {
                int count = r.ReadInt32();
                if (t.ValueType == AssetValueType.ByteArray) f.Value = new AssetTypeValue(AssetValueType.ByteArray, r.ReadBytes(count));
                else
                {
                    for (int i = 0; i < count; i++) f.Children.Add(Read(t.Children[1], r));
                    f.Value = new AssetTypeValue(AssetValueType.Array, new AssetTypeArrayInfo(count));
                }
            }
            else if (t.ValueType == AssetValueType.String) f.Value = new AssetTypeValue(AssetValueType.String, r.ReadBytes(r.ReadInt32()));
            else if (t.ValueType != AssetValueType.None) f.Value = new AssetTypeValue(t.ValueType, ReadScalar(t.ValueType, r));
            else foreach (var child in t.Children) f.Children.Add(Read(child, r));
            if (t.IsAligned) r.Align();
            return f;
        }

        static object ReadScalar(AssetValueType type, AssetsFileReader r)
        {
            switch (type)
            {
                case AssetValueType.Bool: return r.ReadBoolean();
                case AssetValueType.Int8: return r.ReadSByte();
                case AssetValueType.UInt8: return r.ReadByte();
                case AssetValueType.Int16: return r.ReadInt16();
                case AssetValueType.UInt16: return r.ReadUInt16();
                case AssetValueType.Int32: return r.ReadInt32();
                case AssetValueType.UInt32: return r.ReadUInt32();
                case AssetValueType.Int64: return r.ReadInt64();
                case AssetValueType.UInt64: return r.ReadUInt64();
                case AssetValueType.Float: return r.ReadSingle();
                default: return r.ReadDouble();
            }
        }

        public byte[] WriteToByteArray()
        {
            var stream = new MemoryStream();
            using (var w = new AssetsFileWriter(stream)) Write(w);
            return stream.ToArray();
        }

        void Write(AssetsFileWriter w)
        {
            var t = TemplateField;
            if (t.IsArray)
            {
                if (t.ValueType == AssetValueType.ByteArray)
                {
                    w.Write(AsByteArray.Length);
                    w.Write(AsByteArray);
                }
                else
                {
                    w.Write(Children.Count);
                    foreach (var child in Children) child.Write(w);
                }
            }
            else if (t.ValueType == AssetValueType.String)
            {
                var bytes = Raw as byte[] ?? Encoding.UTF8.GetBytes(AsString);
                w.Write(bytes.Length);
                w.Write(bytes);
            }
            else if (t.ValueType != AssetValueType.None) WriteScalar(t.ValueType, w);
            else foreach (var child in Children) child.Write(w);
            if (t.IsAligned) w.Align();
        }

        void WriteScalar(AssetValueType type, AssetsFileWriter w)
        {
            switch (type)
            {
                case AssetValueType.Bool: w.Write(AsBool); break;
                case AssetValueType.Int8: w.Write(AsSByte); break;
                case AssetValueType.UInt8: w.Write(AsByte); break;
                case AssetValueType.Int16: w.Write(AsShort); break;
                case AssetValueType.UInt16: w.Write(AsUShort); break;
                case AssetValueType.Int32: w.Write(AsInt); break;
                case AssetValueType.UInt32: w.Write(AsUInt); break;
                case AssetValueType.Int64: w.Write(AsLong); break;
                case AssetValueType.UInt64: w.Write(AsULong); break;
                case AssetValueType.Float: w.Write(AsFloat); break;
                default: w.Write(AsDouble); break;
            }
        }
    }
}
