// Stand-in for Unity's engine (UnityEngine): meshes and renderers keeping the settings read back; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, Local = 1, TransformZ = 1 }

    public class Mesh : Object
    {
        public Bounds bounds { get; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; }
        public Mesh sharedMesh { get => mesh; }
    }

    public class Renderer : Component
    {
        bool enabledField = true;
        Material[] shared = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;

        public bool enabled { get => enabledField; set => enabledField = value; }
        /// <summary>
        /// Gives a zero-sized box at the object's position, while Unity's renderer bounds enclose
        /// the drawn geometry in world space.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public ShadowCastingMode shadowCastingMode { set { } }
        public bool receiveShadows { set { } }

        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { shared = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = false; } }
        // As Unity does, reading material(s) gives this renderer its own copies.
        public Material material { get => materials.Length > 0 ? materials[0] : null; set => sharedMaterial = value; }
        public Material[] materials
        {
            get
            {
                if (!instanced) { shared = Array.ConvertAll(shared, m => m ? new Material(m) : m); instanced = true; }
                return (Material[])shared.Clone();
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block != null) foreach (var kv in block.props.values) properties.props.values[kv.Key] = kv.Value;
        }
        /// <summary>
        /// The material index is ignored, so every material shares one block here, while Unity
        /// keeps a separate block for each index.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => GetPropertyBlock(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.props.values) block.props.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { set { } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        public int positionCount { set { } }
        /// <summary>
        /// Points and their count are dropped and cannot be read back, while Unity stores each
        /// position for the drawn line.
        /// </summary>
        public void SetPosition(int index, Vector3 position) { }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { set { } }
        public Color endColor { set { } }
        public bool useWorldSpace { set { } }
        public bool loop { set { } }
        public LineAlignment alignment { set { } }
        public int numCapVertices { set { } }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { set { } }
        public float endWidth { set { } }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { set { } }
        public Color endColor { set { } }
        public Gradient colorGradient { set { } }
        public float minVertexDistance { set { } }
        public bool emitting { set { } }
        public void Clear() { }
    }
}
