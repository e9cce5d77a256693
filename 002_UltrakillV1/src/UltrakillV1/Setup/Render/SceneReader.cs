/*
 * Reads a Unity serialized assets file through AssetsTools.NET and returns edited fields from the
 * override map ahead of the file's own data. Only pointers within the same file are followed.
 * Drawables starts at a root GameObject's Transform and walks the hierarchy depth-first. It
 * multiplies each local TRS onto its parent to produce world matrices and collects mesh and
 * material fields per renderer. The material helpers read saved properties, keywords and shader
 * names for the renderer. _includeSkinned is instance state set by Drawables and read by Walk
 * during that call.
 */
using System;
using System.Collections.Generic;
using AssetsTools.NET;
using AssetsTools.NET.Extra;

namespace UltrakillV1.Setup.Render
{
    public sealed class SceneReader
    {
        private readonly AssetsManager _manager;
        private readonly AssetsFileInstance _file;
        /// <summary>
        /// Edited fields by path id that take precedence over the file contents; may be null.
        /// </summary>
        private readonly IDictionary<long, AssetTypeValueField> _overrides;

        public SceneReader(AssetsManager manager, AssetsFileInstance file, IDictionary<long, AssetTypeValueField> overrides)
        {
            _manager = manager;
            _file = file;
            _overrides = overrides;
        }

        /// <summary>
        /// Path id 0 and unknown ids give null; overrides are checked before the file.
        /// </summary>
        public AssetTypeValueField Get(long pathId)
        {
            if (pathId == 0) return null;
            if (_overrides != null && _overrides.TryGetValue(pathId, out var edited)) return edited;
            var info = _file.file.GetAssetInfo(pathId);
            return info == null ? null : _manager.GetBaseField(_file, info);
        }

        /// <summary>
        /// Returns the asset's class id, or -1 for an unknown path id.
        /// </summary>
        public int TypeOf(long pathId) => _file.file.GetAssetInfo(pathId)?.TypeId ?? -1;

        /// <summary>
        /// Dummy, null or cross-file pointers (m_FileID not 0) return 0, which Get turns into null.
        /// </summary>
        public static long PathOf(AssetTypeValueField pptr)
        {
            if (pptr == null || pptr.IsDummy || pptr["m_FileID"].AsInt != 0) return 0;
            return pptr["m_PathID"].AsLong;
        }

        // A named root at the top level of the hierarchy.
        public long FindRoot(string name)
        {
            // Returns the first GameObject with an exact name match whose Transform (class id 4)
            // has no parent, or 0 if none exists.
            foreach (var info in _file.file.GetAssetsOfType(AssetClassID.GameObject))
            {
                var gameObject = Get(info.PathId);
                if (gameObject["m_Name"].AsString != name) continue;
                var transform = Component(gameObject, 4);
                if (transform != 0 && PathOf(Get(transform)["m_Father"]) == 0) return info.PathId;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first component of the given class id, or 0. Walk uses 4 for Transform, 33
        /// for MeshFilter, 23 for MeshRenderer and 137 for SkinnedMeshRenderer.
        /// </summary>
        public long Component(AssetTypeValueField gameObject, int typeId)
        {
            foreach (var entry in gameObject["m_Component"]["Array"].Children)
            {
                var pathId = PathOf(entry["component"]);
                if (pathId != 0 && TypeOf(pathId) == typeId) return pathId;
            }
            return 0;
        }

        /// <summary>
        /// Starts from identity, so the root's own local transform becomes its world transform. The
        /// list comes out in depth-first order.
        /// </summary>
        public List<Drawable> Drawables(long rootGameObject, bool includeSkinned = false)
        {
            var result = new List<Drawable>();
            var root = Get(rootGameObject);
            _includeSkinned = includeSkinned;
            Walk(Component(root, 4), Mat4.Identity(), result);
            return result;
        }

        // MeshFilter + MeshRenderer, plus SkinnedMeshRenderer when requested, drawn with the
        // same world transform.
        private bool _includeSkinned;

        private void Walk(long transformId, Mat4 parent, List<Drawable> result)
        {
            var transform = Get(transformId);
            var gameObject = Get(PathOf(transform["m_GameObject"]));
            // An inactive object stops the walk for its whole subtree, whereas a disabled renderer
            // only drops that one drawable.
            if (gameObject == null || !gameObject["m_IsActive"].AsBool) return;
            var p = transform["m_LocalPosition"]; var q = transform["m_LocalRotation"]; var s = transform["m_LocalScale"];
            // parent * local applies the node's own TRS first and then every ancestor's.
            var world = parent * Mat4.TRS(p["x"].AsFloat, p["y"].AsFloat, p["z"].AsFloat,
                q["x"].AsFloat, q["y"].AsFloat, q["z"].AsFloat, q["w"].AsFloat,
                s["x"].AsFloat, s["y"].AsFloat, s["z"].AsFloat);

            var filter = Component(gameObject, 33);
            var renderer = Component(gameObject, 23);
            if (filter != 0 && renderer != 0)
            {
                var meshRenderer = Get(renderer);
                var mesh = Get(PathOf(Get(filter)["m_Mesh"]));
                if (meshRenderer["m_Enabled"].AsBool && mesh != null)
                {
                    var materials = new List<AssetTypeValueField>();
                    // Unresolvable material pointers add null entries, keeping positions aligned
                    // with submesh indices.
                    foreach (var material in meshRenderer["m_Materials"]["Array"].Children) materials.Add(Get(PathOf(material)));
                    result.Add(new Drawable { World = world, Mesh = mesh, Materials = materials });
                }
            }

            var skinned = _includeSkinned ? Component(gameObject, 137) : 0;
            if (skinned != 0)
            {
                var skinnedRenderer = Get(skinned);
                var mesh = Get(PathOf(skinnedRenderer["m_Mesh"]));
                if (skinnedRenderer["m_Enabled"].AsBool && mesh != null)
                {
                    var materials = new List<AssetTypeValueField>();
                    foreach (var material in skinnedRenderer["m_Materials"]["Array"].Children) materials.Add(Get(PathOf(material)));
                    result.Add(new Drawable { World = world, Mesh = mesh, Materials = materials });
                }
            }

            foreach (var child in transform["m_Children"]["Array"].Children) Walk(PathOf(child), world, result);
        }

        /// <summary>
        /// Returns the "second" value of the first entry in the named saved-property list whose
        /// "first" matches, or null.
        /// </summary>
        public static AssetTypeValueField Property(AssetTypeValueField material, string list, string name)
        {
            if (material == null) return null;
            foreach (var entry in material["m_SavedProperties"][list]["Array"].Children)
                if (entry["first"].AsString == name) return entry["second"];
            return null;
        }

        /// <summary>
        /// The older space-separated string is padded so matches are whole words: " _EMISSION
        /// _NORMALMAP " contains " _EMISSION ". Without that string, the m_ValidKeywords array is
        /// searched instead.
        /// </summary>
        public bool HasKeyword(AssetTypeValueField material, string keyword)
        {
            if (material == null) return false;
            var keywords = material["m_ShaderKeywords"];
            if (!keywords.IsDummy && keywords.Value != null)
                return (" " + keywords.AsString + " ").Contains(" " + keyword + " ");
            var valid = material["m_ValidKeywords"];
            if (!valid.IsDummy)
                foreach (var enabled in valid["Array"].Children)
                    if (enabled.AsString == keyword) return true;
            return false;
        }

        /// <summary>
        /// Returns an empty string when the material, shader or parsed form is missing, so callers
        /// can use StartsWith and Contains without null checks.
        /// </summary>
        public string ShaderName(AssetTypeValueField material)
        {
            var shader = material == null ? null : Get(PathOf(material["m_Shader"]));
            if (shader == null) return "";
            var parsed = shader["m_ParsedForm"];
            return !parsed.IsDummy ? parsed["m_Name"].AsString : "";
        }

        /// <summary>
        /// One renderable node: its world matrix, its mesh field, and its materials indexed by
        /// submesh.
        /// </summary>
        public struct Drawable
        {
            public Mat4 World;
            public AssetTypeValueField Mesh;
            public List<AssetTypeValueField> Materials;
        }
    }
}
