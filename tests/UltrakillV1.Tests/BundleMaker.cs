/*
 * Builds Unity asset files in memory for tests: SerializedFile turns a list of Obj values into a
 * serialized file, and Bundle wraps named byte entries, such as those files, into a UnityFS
 * bundle. Type trees are made of Node objects through the small factory methods; SerializedFile
 * writes each distinct tree once through TypeTree and each object's value through Value, which
 * walks the tree and hands leaves to Scalar. Sizes and offsets known only at the end are written
 * as zeros first and filled in by seeking back. Little-endian numbers come from BinaryWriter,
 * big-endian ones from Big.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using K4os.Compression.LZ4;

namespace UltrakillV1.Tests
{
    /// <summary>
    /// Writes Unity files byte by byte: a serialized file (version 21 or 22) with embedded type
    /// trees, and a UnityFS bundle of named entries. Values follow their type tree: a dictionary by
    /// field name (missing fields write zero), a list by position or for an array, a byte[] for a
    /// byte array (or a string), a long for a PPtr's path id.
    /// </summary>
    public static class BundleMaker
    {
        /// <summary>
        /// One type tree node with its children in field order; IsArray marks the array node
        /// itself, whose two kids are the size and the element, and Align pads to 4 bytes after the
        /// node's value.
        /// </summary>
        public sealed class Node
        {
            public string Type, Name;
            public bool Align, IsArray;
            public Node[] Kids = Array.Empty<Node>();
        }

        /// <summary>
        /// One object to write; Bytes stays null until SerializedFile fills it.
        /// </summary>
        public sealed class Obj
        {
            public long PathId;
            public int ClassId;
            public Node Type;
            public object Value;
            /// <summary>The object's bytes as written.</summary>
            public byte[] Bytes;
        }

        public static Node N(string type, string name, params Node[] kids) => new Node { Type = type, Name = name, Kids = kids };
        /// <summary>
        /// Sets Align on the given node and returns that same node, so a node already shared
        /// elsewhere changes too.
        /// </summary>
        public static Node Aligned(Node n) { n.Align = true; return n; }
        /// <summary>
        /// The Array node inside vectors and strings: a size, then any number of elements.
        /// </summary>
        static Node ArrayOf(Node element, bool align) =>
            new Node { Type = "Array", Name = "Array", IsArray = true, Align = align, Kids = new[] { N("int", "size"), element } };
        /// <summary>
        /// A string is a char array padded to 4 after its data.
        /// </summary>
        public static Node Str(string name) => N("string", name, ArrayOf(N("char", "data"), true));
        /// <summary>
        /// The array is aligned only for UInt8 elements: a byte vector of 3 takes 4 + 3 = 7 bytes
        /// plus one pad byte, while float vectors always end on a 4-byte boundary.
        /// </summary>
        public static Node Vec(string name, Node element) => N("vector", name, ArrayOf(element, element.Type == "UInt8"));
        /// <summary>
        /// Raw byte blob as one aligned array node; Value writes a byte[] given for it as length
        /// then bytes.
        /// </summary>
        public static Node Bytes(string name) =>
            new Node { Type = "TypelessData", Name = name, IsArray = true, Align = true, Kids = new[] { N("int", "size"), N("UInt8", "data") } };
        /// <summary>
        /// Reference field: a file id and a 64-bit path id.
        /// </summary>
        public static Node PPtr(string type, string name) => N("PPtr<" + type + ">", name, N("int", "m_FileID"), N("SInt64", "m_PathID"));
        /// <summary>
        /// Composite of float fields named by a comma list, such as "x,y,z".
        /// </summary>
        public static Node Floats(string type, string name, string names) =>
            N(type, name, names.Split(',').Select(n => N("float", n)).ToArray());
        /// <summary>UInt32 fields, or UInt8 for names marked with ^.</summary>
        public static Node Ints(string type, string name, string names) =>
            N(type, name, names.Split(',').Select(n => N(n.StartsWith("^") ? "UInt8" : "UInt32", n.TrimStart('^'))).ToArray());
        /// <summary>
        /// Field values by name for Value; a repeated name makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, object> V(params (string Name, object Value)[] fields) => fields.ToDictionary(f => f.Name, f => f.Value);

        // A few names given as offsets into Unity's common string table, so both kinds are read.
        static readonly Dictionary<string, uint> Common = new Dictionary<string, uint>
        {
            ["Array"] = 49, ["Base"] = 55, ["bool"] = 76, ["char"] = 81, ["data"] = 106, ["float"] = 161, ["int"] = 222,
            ["m_GameObject"] = 374, ["m_Name"] = 427, ["PPtr<GameObject>"] = 564, ["SInt64"] = 814, ["size"] = 795,
            ["string"] = 840, ["TypelessData"] = 894, ["UInt32"] = 914, ["UInt8"] = 928, ["vector"] = 981, ["Vector3f"] = 997,
        };

        public static byte[] SerializedFile(int version, string unityVersion, IList<Obj> objects, params string[] externals)
        {
            // Distinct compares Node references, so objects share a type entry only when they
            // share the same Node instance; the entry's class id is taken from the first object
            // using it.
            var types = objects.Select(o => o.Type).Distinct().ToList();
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            // Header placeholder, 20 bytes before version 22 and 48 from it on, overwritten at the
            // end.
            int header = version >= 22 ? 48 : 20;
            w.Write(new byte[header]);
            Text(w, unityVersion);
            w.Write(19);
            w.Write(true);
            w.Write(types.Count);
            foreach (var t in types)
            {
                w.Write(objects.First(o => o.Type == t).ClassId);
                w.Write((byte)0);
                w.Write((short)-1);
                w.Write(new byte[16]);
                TypeTree(w, t);
                w.Write(0);
            }
            w.Write(objects.Count);
            // at is each object's offset inside the data section, rounded up to 8 after each
            // object to match the padding written there: starting at 0, a 13-byte object puts the
            // next at 16.
            long at = 0;
            foreach (var o in objects)
            {
                // The value is serialized first so its length is known for the table entry.
                var data = new MemoryStream();
                Value(new BinaryWriter(data), o.Type, o.Value);
                o.Bytes = data.ToArray();
                while (s.Position % 4 != 0) w.Write((byte)0);
                w.Write(o.PathId);
                // Offsets are 64-bit from version 22 on, 32-bit before.
                if (version >= 22) w.Write(at); else w.Write((uint)at);
                w.Write(o.Bytes.Length);
                // The type is given as its index in the distinct type list.
                w.Write(types.IndexOf(o.Type));
                at = (at + o.Bytes.Length + 7) / 8 * 8;
            }
            w.Write(0);
            w.Write(externals.Length);
            // External file references, each written as zeroed fields followed by its path text.
            foreach (var e in externals)
            {
                w.Write((byte)0);
                w.Write(new byte[20]);
                Text(w, e);
            }
            w.Write(0);
            w.Write((byte)0);
            // Metadata size runs from the end of the header to here, before the padding.
            long metadata = s.Position - header;
            while (s.Position % 16 != 0) w.Write((byte)0);
            // Object data starts on the next 16-byte boundary; each object is padded to 8 so the
            // offsets recorded above hold.
            long dataOffset = s.Position;
            foreach (var o in objects)
            {
                w.Write(o.Bytes);
                while (s.Position % 8 != 0) w.Write((byte)0);
            }
            long size = s.Position;
            s.Position = 0;
            // Rewrites the header big-endian: from version 22, four 4-byte fields, metadata size
            // in 4 bytes, then file size and data offset in 8 bytes each and 8 more zero bytes, 48
            // in all; before that five 4-byte fields, 20 in all, matching the placeholder.
            if (version >= 22) Big(w, 0, 4, 0, 4, version, 4, 0, 4, 0, 4, metadata, 4, size, 8, dataOffset, 8, 0, 8);
            else Big(w, metadata, 4, size, 4, version, 4, dataOffset, 4, 0, 4);
            return s.ToArray();
        }

        /// <summary>
        /// Flattens the tree depth-first with each node's depth, so a node's children are the
        /// following nodes one level deeper until the depth drops back, then writes one string
        /// buffer after the nodes.
        /// </summary>
        static void TypeTree(BinaryWriter w, Node root)
        {
            var nodes = new List<(Node Node, int Level)>();
            void Walk(Node n, int level) { nodes.Add((n, level)); foreach (var k in n.Kids) Walk(k, level + 1); }
            Walk(root, 0);
            var local = new MemoryStream();
            var offsets = new Dictionary<string, uint>();
            // A name in Common is written as its offset with the top bit set; any other name is
            // stored once, NUL-terminated, in the local buffer and referred to by its byte offset,
            // so new names "m_Speed" then "m_Hp" get 0 and 8.
            uint Offset(string text)
            {
                if (Common.TryGetValue(text, out var c)) return c | 0x80000000;
                if (!offsets.TryGetValue(text, out var o))
                {
                    offsets[text] = o = (uint)local.Length;
                    var bytes = Encoding.UTF8.GetBytes(text + "\0");
                    local.Write(bytes, 0, bytes.Length);
                }
                return o;
            }
            // All offsets are taken before writing so the buffer length in the header is final.
            var table = nodes.Select(n => (n.Node, n.Level, Type: Offset(n.Node.Type), Name: Offset(n.Node.Name))).ToList();
            w.Write(nodes.Count);
            w.Write((int)local.Length);
            for (int i = 0; i < table.Count; i++)
            {
                w.Write((ushort)1);
                w.Write((byte)table[i].Level);
                w.Write((byte)(table[i].Node.IsArray ? 1 : 0));
                w.Write(table[i].Type);
                w.Write(table[i].Name);
                w.Write(Size(table[i].Node.Type));
                w.Write(i);
                w.Write(table[i].Node.Align ? 0x4000 : 0);
                w.Write(0UL);
            }
            w.Write(local.ToArray());
        }

        /// <summary>
        /// Byte size of fixed-width scalars; -1 for every composite or variable-length node.
        /// </summary>
        static int Size(string type) => type switch
        {
            "bool" or "UInt8" or "char" => 1, "UInt16" or "SInt16" => 2,
            "int" or "UInt32" or "float" => 4, "SInt64" or "UInt64" => 8, _ => -1,
        };

        /// <summary>
        /// Writes v in the shape of node n. Arrays take a byte[] as is or an IList item by item
        /// through the element node; strings take a byte[] or text.
        /// </summary>
        static void Value(BinaryWriter w, Node n, object v)
        {
            if (n.IsArray)
            {
                if (v is byte[] bytes) { w.Write(bytes.Length); w.Write(bytes); }
                else
                {
                    // A null or non-list value writes a count of 0.
                    var items = (v as IList) ?? Array.Empty<object>();
                    w.Write(items.Count);
                    foreach (var item in items) Value(w, n.Kids[1], item);
                }
            }
            else if (n.Type == "string")
            {
                // A null string writes length 0; the pad after it comes from the char array's
                // Align set by Str.
                var bytes = v as byte[] ?? Encoding.UTF8.GetBytes((string)v ?? "");
                w.Write(bytes.Length);
                w.Write(bytes);
                if (n.Kids[0].Align) Align(w);
            }
            else if (n.Kids.Length == 0) Scalar(w, n.Type, v ?? 0);
            else if (n.Type.StartsWith("PPtr<") && v is not IDictionary) { w.Write(0); w.Write(Convert.ToInt64(v ?? 0L)); }
            else if (v is IList list && !(n.Kids.Length == 1 && n.Kids[0].IsArray))
                for (int i = 0; i < n.Kids.Length; i++) Value(w, n.Kids[i], list[i]);
            else if (v is IDictionary fields)
                foreach (var k in n.Kids) Value(w, k, fields.Contains(k.Name) ? fields[k.Name] : null);
            else foreach (var k in n.Kids) Value(w, k, v);
            // After any value, whether a composite built from a list, a dictionary or the same
            // value handed down to every child (how a vector passes its list to its one array
            // child), the node's own Align pads to 4. Leaves given null write zero, and a PPtr
            // given a number writes file id 0 and that path id.
            if (n.Align) Align(w);
        }

        /// <summary>
        /// Unknown type names throw, so a tree with an unsupported leaf fails when written.
        /// </summary>
        static void Scalar(BinaryWriter w, string type, object v)
        {
            switch (type)
            {
                case "bool": w.Write(Convert.ToBoolean(v)); break;
                case "UInt8": case "char": w.Write(Convert.ToByte(v)); break;
                case "UInt16": w.Write(Convert.ToUInt16(v)); break;
                case "SInt16": w.Write(Convert.ToInt16(v)); break;
                case "int": case "SInt32": w.Write(Convert.ToInt32(v)); break;
                case "UInt32": case "unsigned int": w.Write(Convert.ToUInt32(v)); break;
                case "SInt64": w.Write(Convert.ToInt64(v)); break;
                case "UInt64": w.Write(Convert.ToUInt64(v)); break;
                case "float": w.Write(Convert.ToSingle(v)); break;
                default: throw new ArgumentException("No scalar type " + type);
            }
        }

        /// <summary>A UnityFS bundle (format 7); LZ4 blocks of 1 KB and LZ4 block info, or stored.</summary>
        public static byte[] Bundle(bool lz4, params (string Name, byte[] Data, bool Serialized)[] entries)
        {
            // All entries are laid end to end and cut into 1024-byte blocks, so 2500 bytes give
            // blocks of 1024, 1024 and 452; an entry may span blocks.
            var data = entries.SelectMany(e => e.Data).ToArray();
            var info = new MemoryStream();
            var iw = new BinaryWriter(info);
            var body = new MemoryStream();
            // Block info opens with 16 zero bytes, then the block count and, per block, its plain
            // size, stored size and flags.
            iw.Write(new byte[16]);
            var blocks = Enumerable.Range(0, (data.Length + 1023) / 1024).Select(i => data.Skip(i * 1024).Take(1024).ToArray()).ToList();
            Big(iw, blocks.Count, 4);
            foreach (var block in blocks)
            {
                var stored = lz4 ? Lz4(block) : block;
                Big(iw, block.Length, 4, stored.Length, 4, lz4 ? 3 : 0, 2);
                body.Write(stored, 0, stored.Length);
            }
            // Entries follow with their offset in the joined data, size, flags 4 for serialized
            // files, and name.
            Big(iw, entries.Length, 4);
            long offset = 0;
            foreach (var e in entries)
            {
                Big(iw, offset, 8, e.Data.Length, 8, e.Serialized ? 4 : 0, 4);
                Text(iw, e.Name);
                offset += e.Data.Length;
            }
            var plain = info.ToArray();
            // The block info is compressed the same way as the blocks.
            var packed = lz4 ? Lz4(plain) : plain;
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            Text(w, "UnityFS");
            Big(w, 7, 4);
            Text(w, "5.x.x");
            Text(w, "2019.4.40f1");
            // Position of the total bundle size, written as zero until the length is known.
            long sizeAt = s.Position;
            // Block info right after the header, then padding to 16 before the blocks.
            Big(w, 0, 8, packed.Length, 4, plain.Length, 4, 0x240 | (lz4 ? 3 : 0), 4);
            while (s.Position % 16 != 0) w.Write((byte)0);
            w.Write(packed);
            while (s.Position % 16 != 0) w.Write((byte)0);
            w.Write(body.ToArray());
            // Seeks back to put the final length over the zero.
            s.Position = sizeAt;
            Big(w, s.Length, 8);
            return s.ToArray();
        }

        static byte[] Lz4(byte[] bytes)
        {
            // Encodes into a buffer of the largest possible output size and keeps only the bytes
            // written.
            var packed = new byte[LZ4Codec.MaximumOutputSize(bytes.Length)];
            return packed.Take(LZ4Codec.Encode(bytes, packed, LZ4Level.L09_HC)).ToArray();
        }

        /// <summary>Big-endian numbers, given as value, width pairs.</summary>
        static void Big(BinaryWriter w, params long[] pairs)
        {
            // Most significant byte first: (7, 4) writes 00 00 00 07, and a width of 2 keeps only
            // the low two bytes.
            for (int i = 0; i < pairs.Length; i += 2)
                for (int b = (int)pairs[i + 1] - 1; b >= 0; b--) w.Write((byte)(pairs[i] >> (8 * b)));
        }

        /// <summary>
        /// NUL-terminated UTF-8.
        /// </summary>
        static void Text(BinaryWriter w, string text) { w.Write(Encoding.UTF8.GetBytes(text)); w.Write((byte)0); }

        /// <summary>
        /// Pads to a 4-byte boundary of the whole stream, not of the current value.
        /// </summary>
        static void Align(BinaryWriter w) { while (w.BaseStream.Position % 4 != 0) w.Write((byte)0); }
    }
}
