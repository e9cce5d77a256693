/*
 * Parses JSON text into nested dictionaries, lists, strings, doubles, bools and nulls, and writes
 * such trees back out as JSON text. Parsing is recursive descent. Parse hands one shared position
 * to ParseValue, which dispatches on the next character and recurses into objects and arrays.
 * Parse then rejects anything left after the value. Writing walks a tree the same way into one
 * StringBuilder, indenting two spaces per depth level. The small accessor helpers read typed
 * fields from a parsed object and return a fallback when the key is missing or holds another type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UltrakillV1.Setup.Json
{
    /// <summary>
    /// Tiny JSON reader/writer for the recipe and the asset state file (no external dependency).
    /// Parse gives: Dictionary&lt;string, object&gt; (object), List&lt;object&gt; (array), string, double, bool.
    /// Numbers are double (enough for this schema).
    /// </summary>
    public static class MiniJson
    {
        public static object? Parse(string text)
        {
            int pos = 0;
            var value = ParseValue(text, ref pos);
            SkipWhite(text, ref pos);
            // Only whitespace may follow the top-level value: for "1 2", ParseValue reads 1,
            // whitespace skipping stops at position 2, and the throw reports position 2.
            if (pos != text.Length) throw new FormatException("Trailing characters at " + pos);
            return value;
        }

        /// <summary>
        /// Leaves pos just past the value it read, so callers continue at a separator or closing
        /// bracket.
        /// </summary>
        private static object? ParseValue(string s, ref int pos)
        {
            SkipWhite(s, ref pos);
            if (pos >= s.Length) throw new FormatException("Unexpected end of JSON");
            char c = s[pos];
            if (c == '{')
            {
                var d = new Dictionary<string, object?>();
                pos++;
                SkipWhite(s, ref pos);
                // An empty object returns here, before the loop that expects a key.
                if (s[pos] == '}') { pos++; return d; }
                while (true)
                {
                    SkipWhite(s, ref pos);
                    string key = ParseString(s, ref pos);
                    SkipWhite(s, ref pos);
                    Expect(s, ref pos, ':');
                    // A repeated key overwrites the earlier value, so the last occurrence wins.
                    d[key] = ParseValue(s, ref pos);
                    SkipWhite(s, ref pos);
                    // A comma means another pair follows; any other character ends the object and
                    // must be the closing brace.
                    if (s[pos] == ',') { pos++; continue; }
                    break;
                }
                Expect(s, ref pos, '}');
                return d;
            }
            if (c == '[')
            {
                var l = new List<object?>();
                pos++;
                SkipWhite(s, ref pos);
                if (s[pos] == ']') { pos++; return l; }
                while (true)
                {
                    l.Add(ParseValue(s, ref pos));
                    SkipWhite(s, ref pos);
                    // As with objects, a comma means another item follows and anything else must
                    // be the closing bracket.
                    if (s[pos] == ',') { pos++; continue; }
                    break;
                }
                Expect(s, ref pos, ']');
                return l;
            }
            if (c == '"') return ParseString(s, ref pos);
            // Literals are matched by ordinal comparison of the next four or five characters, and
            // the length check keeps that comparison inside the string.
            if (s.Length - pos >= 4 && string.CompareOrdinal(s, pos, "true", 0, 4) == 0) { pos += 4; return true; }
            if (s.Length - pos >= 5 && string.CompareOrdinal(s, pos, "false", 0, 5) == 0) { pos += 5; return false; }
            if (s.Length - pos >= 4 && string.CompareOrdinal(s, pos, "null", 0, 4) == 0) { pos += 4; return null; }
            // Collects the longest run of number characters and lets double.Parse judge it with
            // the invariant culture, so the dot is always the decimal point; for example "-1.5e3"
            // yields -1500.
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
            // No number characters at all means no valid value starts at this position.
            if (start == pos) throw new FormatException($"Unexpected '{c}' at {pos}");
            return double.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string ParseString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (true)
            {
                // Reads and advances; the closing quote ends the string and is not included in it.
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c == '\\')
                {
                    char e = s[pos++];
                    // Escapes other than n, r, t, b, f and u append the escaped character itself,
                    // which covers escaped quotes, backslashes and slashes.
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u': sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber)); pos += 4; break;
                        default: sb.Append(e); break;
                    }
                }
                else sb.Append(c);
            }
        }

        /// <summary>
        /// Consumes exactly one required character, or throws with the position where it was
        /// expected.
        /// </summary>
        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c) throw new FormatException($"Expected '{c}' at {pos}");
            pos++;
        }

        private static void SkipWhite(string s, ref int pos) { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }

        /// <summary>Writer: values as strings, numbers, bool; containers as dictionaries/lists.</summary>
        public static string Write(object? value, bool indent = true)
        {
            var sb = new StringBuilder();
            // Starts at depth 0; with indent false, no line breaks are written.
            WriteValue(sb, value, indent, 0);
            return sb.ToString();
        }

        private static void WriteValue(StringBuilder sb, object? v, bool indent, int depth)
        {
            // Case order matters: a string is itself enumerable, so it must match before the
            // IEnumerable case, and dictionaries must match before general sequences for the same
            // reason.
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s: WriteString(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                // The "R" format prints enough digits to read the same double back, and the
                // invariant culture keeps the dot as the decimal point.
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                // A float is widened to double first, so 0.1f prints as 0.10000000149011612.
                case float f: sb.Append(((double)f).ToString("R", CultureInfo.InvariantCulture)); break;
                case int i: sb.Append(i.ToString(CultureInfo.InvariantCulture)); break;
                case long l: sb.Append(l.ToString(CultureInfo.InvariantCulture)); break;
                case uint u: sb.Append(u.ToString(CultureInfo.InvariantCulture)); break;
                case IDictionary<string, object?> dict:
                    sb.Append('{');
                    bool first = true;
                    // Keys are written in the dictionary's own enumeration order.
                    foreach (var kv in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        NewLine(sb, indent, depth + 1);
                        WriteString(sb, kv.Key);
                        sb.Append(indent ? ": " : ":");
                        WriteValue(sb, kv.Value, indent, depth + 1);
                    }
                    // An empty dictionary writes {} with no line break inside.
                    if (!first) NewLine(sb, indent, depth);
                    sb.Append('}');
                    break;
                case System.Collections.IEnumerable en:
                    bool firstL = true;
                    // simple lists of strings/numbers: inline; lists of objects: one per line
                    bool inline = true;
                    // Pre-scans the items. A list holding any dictionary or non-string sequence
                    // goes one item per line; otherwise it stays on one line, such as [1, 2, 3].
                    // The sequence is enumerated twice, once here and once while writing.
                    foreach (var o in en) { if (o is IDictionary<string, object?> || (o is System.Collections.IEnumerable && !(o is string))) { inline = false; break; } }
                    sb.Append('[');
                    foreach (var o in en)
                    {
                        // Inline lists keep a space after each comma even when indent is false.
                        if (!firstL) sb.Append(inline ? ", " : ",");
                        firstL = false;
                        if (!inline) NewLine(sb, indent, depth + 1);
                        WriteValue(sb, o, indent, depth + 1);
                    }
                    if (!firstL && !inline) NewLine(sb, indent, depth);
                    sb.Append(']');
                    break;
                default:
                    // Any other type falls back to its invariant-culture text, written without
                    // quotes.
                    sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private static void NewLine(StringBuilder sb, bool indent, int depth)
        {
            if (!indent) return;
            sb.Append('\n');
            // Two spaces per depth level.
            sb.Append(' ', depth * 2);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // Convenience accessors for the parse result
        public static Dictionary<string, object?>? Obj(object? o, string key) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true ? v as Dictionary<string, object?> : null;
        /// <summary>
        /// Returns null when o is not an object, the key is absent, or the value is not an array.
        /// </summary>
        public static List<object?>? Arr(object? o, string key) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true ? v as List<object?> : null;
        /// <summary>
        /// Any non-null value is converted to text, so a JSON number 2 gives "2"; a missing key or
        /// a null value gives the fallback.
        /// </summary>
        public static string? Str(object? o, string key, string? fallback = null) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : fallback;
        /// <summary>
        /// Only a double counts, so a numeric string such as "3" yields the fallback.
        /// </summary>
        public static double Num(object? o, string key, double fallback = 0) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true && v is double d ? d : fallback;
        /// <summary>
        /// A string is parsed as an integer. Other values go through Convert.ToInt64, which rounds
        /// a double to the nearest integer with ties to even (2.5 gives 2) and turns null into 0. A
        /// missing key also gives 0.
        /// </summary>
        public static long Long(object? o, string key) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true ? (v is string s ? long.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture)) : 0;
        /// <summary>
        /// Only a real JSON bool counts, so the string "true" yields the fallback.
        /// </summary>
        public static bool Bool(object? o, string key, bool fallback = false) => (o as Dictionary<string, object?>)?.TryGetValue(key, out var v) == true && v is bool b ? b : fallback;
    }
}
