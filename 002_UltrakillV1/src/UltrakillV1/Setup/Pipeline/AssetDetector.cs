using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>
    /// Missing: no setup has run yet. Ready (also named Ok): the bundle matches its state and the
    /// recipe. NotSupported: the mod's own recipe files are missing or unreadable.
    /// </summary>
    public enum AssetStatus { Missing, Ready, Ok = Ready, Outdated, Damaged, NotSupported }

    public sealed class AssetCheck
    {
        public AssetStatus Status;
        public string Detail;
        /// <summary>The installed bundle's full path; it may not exist.</summary>
        public string BundlePath;
        /// <summary>The saved state; null when there is none or it is unreadable.</summary>
        public AssetState State;
    }

    /// <summary>Compares the installed bundle and its state file with the mod's recipe folder.</summary>
    public static class AssetDetector
    {
        /// <summary>
        /// Without fullHash the bundle is checked by size only; with it, by its SHA-256 too.
        /// Never throws: an unreadable file is a status.
        /// </summary>
        public static AssetCheck Check(string recipeFolder, string assetFolder, bool fullHash)
        {
            Recipe.Recipe recipe;
            string recipeSha;
            try { recipe = Recipe.Recipe.Load(recipeFolder); recipeSha = RecipeSha(recipeFolder); }
            catch (Exception ex) { return new AssetCheck { Status = AssetStatus.NotSupported, Detail = "recipe unreadable: " + ex.Message }; }

            var check = new AssetCheck { BundlePath = Path.Combine(assetFolder, recipe.OutputFile) };
            string statePath = Path.Combine(assetFolder, AssetState.FileName);
            if (!File.Exists(statePath)) return Status(check, AssetStatus.Missing, "not set up yet");
            try { check.State = AssetState.Load(statePath); }
            catch (Exception ex) { return Status(check, AssetStatus.Damaged, "state file unreadable: " + ex.Message); }
            // An outdated bundle is still the one on disk, which the mod may keep using meanwhile.
            if (!string.IsNullOrEmpty(check.State.BundleFile)) check.BundlePath = Path.Combine(assetFolder, check.State.BundleFile);
            if (check.State.AssetVersion != recipe.AssetVersion || check.State.RecipeSha256 != recipeSha)
                return Status(check, AssetStatus.Outdated, "made for assets " + check.State.AssetVersion + ", the mod needs " + recipe.AssetVersion);
            try
            {
                var bundle = new FileInfo(check.BundlePath);
                if (!bundle.Exists) return Status(check, AssetStatus.Damaged, "bundle missing");
                if (bundle.Length != check.State.BundleSize || (fullHash && FileSha(check.BundlePath) != check.State.BundleSha256))
                    return Status(check, AssetStatus.Damaged, "bundle changed since it was built");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Status(check, AssetStatus.Damaged, "bundle unreadable: " + ex.Message);
            }
            return Status(check, AssetStatus.Ready, "ok");
        }

        private static AssetCheck Status(AssetCheck check, AssetStatus status, string detail)
        {
            check.Status = status; check.Detail = detail;
            return check;
        }

        /// <summary>
        /// SHA-256 (lowercase hex) over every file of the recipe folder, names and contents, so a
        /// changed template, setup header or layer outdates the assets as a changed recipe does.
        /// </summary>
        public static string RecipeSha(string recipeFolder)
        {
            using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                foreach (string file in Directory.GetFiles(recipeFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    sha.AppendData(Encoding.UTF8.GetBytes(Path.GetRelativePath(recipeFolder, file).Replace('\\', '/') + "\n"));
                    sha.AppendData(File.ReadAllBytes(file));
                }
                return Hex(sha.GetHashAndReset());
            }
        }

        internal static string FileSha(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
                return Hex(sha.ComputeHash(stream));
        }

        private static string Hex(byte[] hash) => BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
}
