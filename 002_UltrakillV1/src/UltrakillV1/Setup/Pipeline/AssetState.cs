/*
 * Save writes every field as one flat JSON object through MiniJson.Write, and Load reads each back
 * under the same camel-case key, so a field added to one method needs its key added in the other
 * as well. AssetInstaller.Install fills a state and saves it beside the bundle;
 * AssetDetector.Check loads it and compares it with the current recipe and the bundle on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UltrakillV1.Setup.Json;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>
    /// What an installed bundle was built from, saved as JSON beside it. The bundle's size and
    /// hash are filled in by AssetInstaller.Install so that AssetDetector.Check can verify it.
    /// </summary>
    public sealed class AssetState
    {
        /// <summary>
        /// AssetInstaller writes the state under this name through a .tmp copy, and Recover deletes
        /// a .tmp left by an interrupted run.
        /// </summary>
        public const string FileName = "state.json";

        /// <summary>
        /// Check reports Outdated when this value or RecipeSha256 differs from the current recipe's
        /// value.
        /// </summary>
        public string AssetVersion;
        public string RecipeSha256;
        /// <summary>
        /// When set, Check looks for the bundle under this name rather than the recipe's
        /// OutputFile.
        /// </summary>
        public string BundleFile;
        public string ModVersion;
        public string CreatedUtc;
        public string GameUnityVersion;
        public string GameBuildId;
        public int ChangedSources;
        public int SkippedOptional;
        public List<string> Warnings = new List<string>();
        public long BundleSize;
        public string BundleSha256;

        public void Save(string path)
        {
            File.WriteAllText(path, MiniJson.Write(new Dictionary<string, object>
            {
                { "assetVersion", AssetVersion }, { "recipeSha256", RecipeSha256 }, { "bundleFile", BundleFile },
                { "modVersion", ModVersion }, { "createdUtc", CreatedUtc }, { "gameUnityVersion", GameUnityVersion },
                { "gameBuildId", GameBuildId }, { "changedSources", ChangedSources }, { "skippedOptional", SkippedOptional },
                { "warnings", Warnings }, { "bundleSize", BundleSize }, { "bundleSha256", BundleSha256 },
            }));
        }

        public static AssetState Load(string path)
        {
            object json = MiniJson.Parse(File.ReadAllText(path));
            return new AssetState
            {
                AssetVersion = MiniJson.Str(json, "assetVersion"),
                RecipeSha256 = MiniJson.Str(json, "recipeSha256"),
                BundleFile = MiniJson.Str(json, "bundleFile"),
                ModVersion = MiniJson.Str(json, "modVersion"),
                CreatedUtc = MiniJson.Str(json, "createdUtc"),
                GameUnityVersion = MiniJson.Str(json, "gameUnityVersion"),
                GameBuildId = MiniJson.Str(json, "gameBuildId"),
                ChangedSources = (int)MiniJson.Num(json, "changedSources"),
                SkippedOptional = (int)MiniJson.Num(json, "skippedOptional"),
                Warnings = MiniJson.Arr(json, "warnings")?.Select(w => (string)w).ToList() ?? new List<string>(),
                BundleSize = MiniJson.Long(json, "bundleSize"),
                BundleSha256 = MiniJson.Str(json, "bundleSha256"),
            };
        }
    }
}
