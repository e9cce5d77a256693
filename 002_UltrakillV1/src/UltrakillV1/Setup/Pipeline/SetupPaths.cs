/*
 * Chooses where generated assets are stored: a fixed subfolder of the user's local application
 * data folder when it can be created and written to, otherwise the caller's fallback.
 */
using System;
using System.IO;

namespace UltrakillV1.Setup.Pipeline
{
    public static class SetupPaths
    {
        /// <summary>Name of the target folder in the mod's recipe folder.</summary>
        public const string RecipeFolderName = "UltrakillV1.Setup";

        /// <summary>Default asset folder: %LOCALAPPDATA%\Saidrog\UltrakillV1Survivor (fallback: config folder).</summary>
        public static string DefaultAssetFolder(string fallback)
        {
            try
            {
                var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!string.IsNullOrEmpty(local))
                {
                    var dir = Path.Combine(local, "Lanvira", "UltrakillV1Survivor");
                    Directory.CreateDirectory(dir);
                    // writability test
                    var probe = Path.Combine(dir, ".write-test");
                    // Writing and then deleting a probe file proves the folder is writable; any
                    // exception skips straight to the fallback.
                    File.WriteAllText(probe, "ok");
                    File.Delete(probe);
                    return dir;
                }
            }
            catch (Exception) { }
            return fallback;
        }
    }
}
