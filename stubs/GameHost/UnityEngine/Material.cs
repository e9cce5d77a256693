// Stand-in for Unity's engine (UnityEngine): Shader, Material and MaterialPropertyBlock keeping the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        }
    }

    // Values per property id, shared by Material and MaterialPropertyBlock.
    internal class PropertyValues
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal bool Has(int id) => values.ContainsKey(id);
    }

    public class Material : Object
    {
        internal PropertyValues props = new PropertyValues();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// The copy takes the source's property values and keywords but leaves shader null, whereas
        /// Unity's copy constructor also takes the source's shader.
        /// </summary>
        public Material(Material source)
        {
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>
        /// True here only for properties that were set on this material, unlike Unity, where any
        /// property the shader declares counts.
        /// </summary>
        public bool HasProperty(string name) => props.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => props.Has(id);
        public void SetColor(string name, Color value) => props.values[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => props.Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.Get<Color>(id);
        public void SetFloat(string name, float value) => props.values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => props.values[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => props.Get<Texture>(Shader.PropertyToID(name));
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyValues props = new PropertyValues();
        public bool isEmpty => props.values.Count == 0;
        public void Clear() => props.values.Clear();
        public void SetColor(int id, Color value) => props.values[id] = value;
        public Color GetColor(int id) => props.Get<Color>(id);
        public void SetFloat(int id, float value) => props.values[id] = value;
        public void SetTexture(int id, Texture value) => props.values[id] = value;
    }
}
