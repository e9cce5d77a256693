/*
 * Tests GameLocator against fake installs in a temporary folder: Normalize turns a user-given path
 * into the install folder, and Find falls back to the Steam libraries under the Program Files
 * (x86) folder when the given path holds no install. Each test instance gets its own folder,
 * deleted by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UltrakillV1.Setup.Pipeline;
using Xunit;

namespace UltrakillV1.Tests
{
    public class GameLocatorTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder per instance, and xUnit makes one instance per test.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "uk1-locator-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Makes the smallest layout used as an install here: the executable and the data folder
        /// down to StandaloneWindows64.
        /// </summary>
        private string Game(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "ULTRAKILL_Data", "StreamingAssets", "aa", "StandaloneWindows64"));
            File.WriteAllText(Path.Combine(folder, "ULTRAKILL.exe"), "");
            return folder;
        }

        [Fact]
        public void NormalizeAcceptsTheInstallOnly()
        {
            string game = Game(Path.Combine(_root, "ULTRAKILL"));
            Directory.CreateDirectory(Path.Combine(_root, "Other"));
            // A trailing separator, a quoted executable path and a folder inside the install all
            // resolve to the install root; a folder without the layout and a blank string give
            // null.
            Assert.Equal(game, GameLocator.Normalize(game + Path.DirectorySeparatorChar));
            Assert.Equal(game, GameLocator.Normalize("\"" + Path.Combine(game, "ULTRAKILL.exe") + "\""));
            Assert.Equal(game, GameLocator.Normalize(Path.Combine(game, "ULTRAKILL_Data", "StreamingAssets")));
            Assert.Null(GameLocator.Normalize(Path.Combine(_root, "Other")));
            Assert.Null(GameLocator.Normalize(" "));
        }

        [Fact]
        public void FindReadsSteamLibrariesAndBuildId()
        {
            string steam = Path.Combine(_root, "pf86", "Steam", "steamapps");
            string library = Path.Combine(_root, "Library");
            Directory.CreateDirectory(steam);
            // A library list with two entries: the Steam folder itself and a separate library that
            // holds the game and its app manifest.
            File.WriteAllText(Path.Combine(steam, "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + Path.Combine(_root, "pf86", "Steam") + "\"\n\t}\n"
                + "\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
            string game = Game(Path.Combine(library, "steamapps", "common", "ULTRAKILL"));
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_1229490.acf"), "\"AppState\"\n{\n\t\"appid\"\t\t\"1229490\"\n\t\"buildid\"\t\t\"14021987\"\n}\n");
            string saved = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            // Points the variable at the fake Steam folder for this test only; finally restores
            // it, since environment variables are process-wide.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(_root, "pf86"));
            try
            {
                var log = new List<string>();
                // The given path does not exist, so the game must be found through the libraries,
                // logged in their file order.
                Assert.Equal(game, GameLocator.Find(Path.Combine(_root, "nowhere"), log.Add));
                Assert.Contains("Steam libraries: " + Path.Combine(_root, "pf86", "Steam") + ", " + library, log);
                // The build id comes from the app manifest; an install without one gives an empty
                // string.
                Assert.Equal("14021987", GameLocator.BuildId(game));
                Assert.Equal("", GameLocator.BuildId(Game(Path.Combine(_root, "Copy"))));
            }
            finally { Environment.SetEnvironmentVariable("ProgramFiles(x86)", saved); }
        }
    }
}
