using System.Collections.Generic;
using UltrakillV1.Setup.Json;

namespace UltrakillV1.Setup.Recipe
{
    /// <summary>
    /// An object in one of ULTRAKILL's bundles as the recipe recorded it: where it was, and what
    /// it looked like, so it can be found again when the path id moved.
    /// </summary>
    public sealed class SourceRef
    {
        public string Bundle;
        public long PathId;
        public string Type;
        public string Name;
        public string Signature;
        /// <summary>Content hash (AssetBuilder.ContentHash) when the recipe was made; may be empty.</summary>
        public string Sha256;

        internal static SourceRef From(Dictionary<string, object> json)
        {
            if (json == null) return null;
            return new SourceRef
            {
                Bundle = MiniJson.Str(json, "bundle"),
                PathId = MiniJson.Long(json, "pathId"),
                Type = MiniJson.Str(json, "type"),
                Name = MiniJson.Str(json, "name", ""),
                Signature = MiniJson.Str(json, "signature", ""),
                Sha256 = MiniJson.Str(json, "sha256", ""),
            };
        }

        public override string ToString() => $"{Type} '{Name}' ({Bundle}, path id {PathId})";
    }
}
