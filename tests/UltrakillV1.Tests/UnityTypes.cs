/*
 * Describes each Unity class the tests write as a type tree, built from BundleMaker's node
 * helpers. UnityBundleTests hands these trees to each Obj as its Type, and its V values name the
 * nodes they fill. Field order and alignment decide the serialized layout, so nodes must stay in
 * the order shown.
 */
using static UltrakillV1.Tests.BundleMaker;

namespace UltrakillV1.Tests
{
    /// <summary>Type trees of Unity classes, cut to the fields the setup library reads.</summary>
    public static class UnityTypes
    {
        /// <summary>
        /// Streamed data location shared by Texture2D and Mesh: a 64-bit offset, a 32-bit size and
        /// a path string.
        /// </summary>
        static Node StreamingInfo() => N("StreamingInfo", "m_StreamData", N("UInt64", "offset"), N("UInt32", "size"), Str("path"));
        /// <summary>
        /// A bounding box as two float vectors, center and extent, each x, y, z.
        /// </summary>
        static Node Aabb(string name) => N("AABB", name, Floats("Vector3f", "m_Center", "x,y,z"), Floats("Vector3f", "m_Extent", "x,y,z"));

        /// <summary>
        /// The bool is Aligned so the following int starts on a four-byte boundary, as Unity
        /// serialization pads after such fields.
        /// </summary>
        public static readonly Node Texture2D = N("Texture2D", "Base", Str("m_Name"), N("int", "m_Width"), N("int", "m_Height"),
            N("UInt32", "m_CompleteImageSize"), N("int", "m_TextureFormat"), N("int", "m_MipCount"), Aligned(N("bool", "m_IsReadable")),
            N("int", "m_ImageCount"), Bytes("image data"), StreamingInfo());

        /// <summary>
        /// Submeshes, a byte-vector index buffer, vertex data with its channel table and raw vertex
        /// bytes, then bounds and streaming info.
        /// </summary>
        public static readonly Node Mesh = N("Mesh", "Base", Str("m_Name"),
            Vec("m_SubMeshes", N("SubMesh", "data", N("UInt32", "firstByte"), N("UInt32", "indexCount"), N("int", "topology"),
                N("UInt32", "baseVertex"), N("UInt32", "firstVertex"), N("UInt32", "vertexCount"), Aabb("localAABB"))),
            N("int", "m_IndexFormat"), Vec("m_IndexBuffer", N("UInt8", "data")),
            N("VertexData", "m_VertexData", N("UInt32", "m_VertexCount"),
                Vec("m_Channels", Ints("ChannelInfo", "data", "^stream,^offset,^format,^dimension")), Bytes("m_DataSize")),
            Aabb("m_LocalAABB"), StreamingInfo());

        /// <summary>
        /// Component list as pairs holding a PPtr, which the tests read through Array, component
        /// and m_PathID.
        /// </summary>
        public static readonly Node GameObject = N("GameObject", "Base",
            Vec("m_Component", N("ComponentPair", "data", PPtr("Component", "component"))),
            Str("m_Name"), Aligned(N("bool", "m_IsActive")));

        /// <summary>
        /// Rotation, position, scale, child list and parent; Make sets only rotation and scale.
        /// </summary>
        public static readonly Node Transform = N("Transform", "Base", PPtr("GameObject", "m_GameObject"),
            Floats("Quaternionf", "m_LocalRotation", "x,y,z,w"), Floats("Vector3f", "m_LocalPosition", "x,y,z"),
            Floats("Vector3f", "m_LocalScale", "x,y,z"), Vec("m_Children", PPtr("Transform", "data")), PPtr("Transform", "m_Father"));

        public static readonly Node MeshFilter = N("MeshFilter", "Base", PPtr("GameObject", "m_GameObject"), PPtr("Mesh", "m_Mesh"));

        public static readonly Node MeshRenderer = N("MeshRenderer", "Base", PPtr("GameObject", "m_GameObject"),
            Aligned(N("bool", "m_Enabled")), Vec("m_Materials", PPtr("Material", "data")));

        /// <summary>
        /// A property map: a vector of pairs whose first is the property name and whose second is
        /// the given node.
        /// </summary>
        static Node Properties(string name, Node second) => Vec(name, N("pair", "data", Str("first"), second));

        /// <summary>
        /// Shader, keywords and three property maps; Make fills m_TexEnvs with _MainTex and
        /// m_Colors with _Color.
        /// </summary>
        public static readonly Node Material = N("Material", "Base", Str("m_Name"), PPtr("Shader", "m_Shader"), Str("m_ShaderKeywords"),
            N("UnityPropertySheet", "m_SavedProperties",
                Properties("m_TexEnvs", N("UnityTexEnv", "second", PPtr("Texture", "m_Texture"),
                    Floats("Vector2f", "m_Scale", "x,y"), Floats("Vector2f", "m_Offset", "x,y"))),
                Properties("m_Floats", N("float", "second")),
                Properties("m_Colors", Floats("ColorRGBA", "second", "r,g,b,a"))));
    }
}
