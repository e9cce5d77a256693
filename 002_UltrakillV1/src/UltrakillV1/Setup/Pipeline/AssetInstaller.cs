using System;
using System.IO;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>
    /// Puts a built bundle in place with its state file. The old state goes first, so a run cut
    /// short never leaves a state that vouches for the wrong bundle.
    /// </summary>
    public static class AssetInstaller
    {
        public static void Install(string builtFile, string assetFolder, AssetState state, Action<string> log)
        {
            string bundle = Path.Combine(assetFolder, state.BundleFile);
            string statePath = Path.Combine(assetFolder, AssetState.FileName);
            try
            {
                state.BundleSize = new FileInfo(builtFile).Length;
                state.BundleSha256 = AssetDetector.FileSha(builtFile);
                if (File.Exists(statePath)) File.Delete(statePath);
                // The old bundle may still be open in the game, which allows a rename but not a
                // delete; it is moved aside and deleted when possible, else by the next Recover.
                if (File.Exists(bundle + ".old")) File.Delete(bundle + ".old");
                if (File.Exists(bundle)) File.Move(bundle, bundle + ".old");
                File.Move(builtFile, bundle);
                state.Save(statePath + ".tmp");
                File.Move(statePath + ".tmp", statePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new SetupException("setup.error.write", "Cannot install " + bundle + ": " + ex.Message, ex);
            }
            try { File.Delete(bundle + ".old"); } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { }
            log($"Installed {bundle} ({state.BundleSize / 1024} KB)");
        }

        /// <summary>Deletes what an interrupted run left in the asset folder.</summary>
        public static void Recover(string assetFolder, string outputFile, Action<string> log)
        {
            foreach (string leftover in new[] { outputFile + ".building", outputFile + ".building.raw", outputFile + ".old", AssetState.FileName + ".tmp" })
            {
                string path = Path.Combine(assetFolder, leftover);
                if (!File.Exists(path)) continue;
                try { File.Delete(path); log("Removed " + leftover + " left by an interrupted setup"); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { log("Cannot remove " + path + ": " + ex.Message); }
            }
        }
    }
}
