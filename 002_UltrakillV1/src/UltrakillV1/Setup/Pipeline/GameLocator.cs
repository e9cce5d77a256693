/*
 * Find tries the player's chosen folder first, then builds a list of candidate folders from
 * Steam's libraries and from common folders on each fixed drive, and returns the first one that
 * Normalize accepts, logging where it looked. Normalize is the single test for an installation, so
 * every path passes through it. BuildId reads the Steam app manifest beside an installation found
 * this way. Nothing here writes to disk, and bad paths or unreadable files give null or "" rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>
    /// Finds ULTRAKILL's installation folder: the one holding ULTRAKILL_Data\StreamingAssets\aa.
    /// Only folder names are looked at, plus Steam's library list and app manifest.
    /// </summary>
    public static class GameLocator
    {
        /// <summary>
        /// Used only to form the app manifest's file name in BuildId.
        /// </summary>
        private const string SteamAppId = "1229490";

        /// <summary>
        /// The installation folder for that folder, ULTRAKILL.exe or any folder inside the
        /// installation; null for anything else.
        /// </summary>
        public static string Normalize(string folder)
        {
            // A blank input returns here, before GetFullPath, which would throw on it.
            if (string.IsNullOrWhiteSpace(folder)) return null;
            try
            {
                // Surrounding spaces and then quotes are dropped, so a path pasted with its quotes
                // still resolves; a file path such as ULTRAKILL.exe is then replaced by its
                // folder.
                string path = Path.GetFullPath(folder.Trim().Trim('"'));
                if (File.Exists(path)) path = Path.GetDirectoryName(path);
                // Climbs from the folder towards the drive root and returns the first ancestor
                // holding ULTRAKILL_Data\StreamingAssets\aa; from
                // ...\ULTRAKILL\ULTRAKILL_Data\Managed that is ...\ULTRAKILL, two levels up.
                for (var dir = new DirectoryInfo(Path.GetFullPath(Path.Combine(path, "."))); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "ULTRAKILL_Data", "StreamingAssets", "aa"))) return dir.FullName;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is IOException || ex is UnauthorizedAccessException) { }
            return null;
        }

        /// <summary>The preferred folder, else Steam's libraries, else common game folders.</summary>
        public static string Find(string preferred, Action<string> log)
        {
            string found = Normalize(preferred);
            if (found != null) { log("ULTRAKILL at the chosen folder " + found); return found; }
            var candidates = new List<string>();
            // Order sets priority: Steam's libraries come before the guessed folders, and the
            // first candidate that Normalize accepts wins.
            foreach (string library in SteamLibraries(log))
                candidates.Add(Path.Combine(library, "steamapps", "common", "ULTRAKILL"));
            foreach (var drive in DriveInfo.GetDrives())
            {
                // The type is checked first, so IsReady is only asked of fixed drives; removable,
                // network and not-ready drives are skipped.
                if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
                foreach (string common in new[] { "SteamLibrary", "Steam", Path.Combine("Games", "SteamLibrary"), Path.Combine("Games", "Steam") })
                    candidates.Add(Path.Combine(drive.RootDirectory.FullName, common, "steamapps", "common", "ULTRAKILL"));
                candidates.Add(Path.Combine(drive.RootDirectory.FullName, "Games", "ULTRAKILL"));
            }
            foreach (string candidate in candidates)
            {
                found = Normalize(candidate);
                if (found != null) { log("ULTRAKILL found at " + found); return found; }
            }
            log("ULTRAKILL not found in " + candidates.Count + " places");
            return null;
        }

        // Steam's own folder under Program Files is a library, and its libraryfolders.vdf lists
        // the others.
        private static IEnumerable<string> SteamLibraries(Action<string> log)
        {
            var libraries = new List<string>();
            foreach (string programFiles in new[] { "ProgramFiles(x86)", "ProgramFiles" })
            {
                string root = Environment.GetEnvironmentVariable(programFiles);
                // An unset variable, or a Program Files folder without Steam, adds nothing.
                if (string.IsNullOrEmpty(root) || !Directory.Exists(Path.Combine(root, "Steam"))) continue;
                libraries.Add(Path.Combine(root, "Steam"));
                // A missing or unreadable libraryfolders.vdf is logged, and Steam's own folder
                // stays in the list.
                try
                {
                    string vdf = File.ReadAllText(Path.Combine(root, "Steam", "steamapps", "libraryfolders.vdf"));
                    // The file doubles its backslashes, so a listed D:\\SteamLibrary becomes
                    // D:\SteamLibrary here.
                    foreach (Match path in Regex.Matches(vdf, "\"path\"\\s+\"([^\"]*)\""))
                    {
                        // Steam lists its own folder too; each library is searched once.
                        string library = path.Groups[1].Value.Replace("\\\\", "\\");
                        if (!libraries.Exists(l => string.Equals(l, library, StringComparison.OrdinalIgnoreCase))) libraries.Add(library);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { log("No Steam library list in " + root + ": " + ex.Message); }
            }
            log("Steam libraries: " + (libraries.Count == 0 ? "none" : string.Join(", ", libraries)));
            return libraries;
        }

        /// <summary>Steam's build id from the app manifest two folders up; "" when unknown.</summary>
        public static string BuildId(string gameFolder)
        {
            try
            {
                // Two levels up from steamapps\common\ULTRAKILL is steamapps, where Steam keeps
                // the manifest; an installation elsewhere has none there and gets "".
                string manifest = Path.Combine(gameFolder, "..", "..", "appmanifest_" + SteamAppId + ".acf");
                if (File.Exists(manifest))
                {
                    // Only an all-digit build id is accepted.
                    Match id = Regex.Match(File.ReadAllText(manifest), "\"buildid\"\\s+\"(\\d+)\"");
                    if (id.Success) return id.Groups[1].Value;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) { }
            return "";
        }
    }
}
