/*
 * Starts the plug-in in fresh Launch contexts and reads results from the captured console and from
 * static members. WithSetup copies a SetupMaker recipe folder beside the test binaries and writes
 * the plug-in's .cfg, then removes both so other tests start with neither. The auto-setup test
 * runs two launches over the same files: the first builds the bundle and the second loads it. The
 * audio test sends device output to a temporary file through an environment variable and reads
 * back the mixed samples.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BepInEx;
using UltrakillV1.Setup.Audio;
using Xunit;

namespace UltrakillV1.Tests
{
    // The plug-in started as its loader starts it (each test a new launch, see Launch), and the
    // asset setup it runs from its config and the recipe folder beside its dll.
    public class PluginStartTests
    {
        const string SuccessLine = "ULTRAKILL V1 Survivor successfully initialized! MANKIND IS DEAD. BLOOD IS FUEL. HELL IS FULL.";
        const string Setup = "UltrakillV1.Modules.AssetSetup.V1AssetSetup";
        /// <summary>
        /// This is the .cfg in the loader's config folder, named after the plug-in GUID.
        /// </summary>
        static readonly string ConfigPath = Path.Combine(Paths.ConfigPath, UltrakillV1Plugin.PluginGUID + ".cfg");

        // The recipe folder beside the plug-in and the .cfg's setup entries, for one test.
        static void WithSetup(SetupMaker setup, string ultrakillFolder, bool autoSetup, Action run)
        {
            string recipe = Path.Combine(AppContext.BaseDirectory, "UltrakillV1.Setup");
            try
            {
                // Files are copied recursively with their relative paths kept. File.Copy throws if
                // a file already exists, and the finally block's delete prevents that on the next
                // test.
                foreach (string file in Directory.GetFiles(setup.RecipeFolder, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(recipe, Path.GetRelativePath(setup.RecipeFolder, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
                Directory.CreateDirectory(Paths.ConfigPath);
                // bool's ToString writes True or False for AutoSetup.
                File.WriteAllText(ConfigPath, "[Asset Setup]\nUltrakillFolder = " + ultrakillFolder + "\nAssetFolder = " + setup.AssetFolder +
                    "\nAutoSetup = " + autoSetup + "\n");
                run();
            }
            finally
            {
                // Deleting the copied folder leaves later launches without setup files, which the
                // start test expects when it logs that they are missing.
                Directory.Delete(recipe, true);
                File.Delete(ConfigPath);
            }
        }

        [Fact]
        public void StartRegistersV1AndLogsSuccess()
        {
            // Standard error is captured only while the constructor starts the plug-in, and any
            // output there fails the test.
            TextWriter errors = Console.Error;
            var errorLog = new StringWriter();
            Console.SetError(errorLog);
            using var game = new Launch();
            Console.SetError(errors);

            // The success line has to be the last output of the start.
            Assert.EndsWith(SuccessLine, game.Log.ToString().TrimEnd());
            Assert.Contains("The mod's setup files are missing", game.Log.ToString());
            Assert.Equal("", errorLog.ToString());
            // Added is read as a plain sequence because its type belongs to the launch's load
            // context, not the test's.
            var added = ((IEnumerable)game.Static("R2API.ContentAddition", "Added")).Cast<object>().ToList();
            dynamic survivor = game.Static("UltrakillV1.Modules.Prefabs", "V1SurvivorDef");
            dynamic body = game.Static("UltrakillV1.Modules.Prefabs", "V1CharacterBodyPrefab");
            Assert.Contains((object)survivor, added);
            Assert.Contains((object)body, added);
            Assert.Same((object)body, (object)survivor.bodyPrefab);
            // Follows the body's primary skill slot to its family, then checks that the family was
            // added and that its first variant is the Piercer.
            dynamic family = body.GetComponent(game.Type("RoR2.SkillLocator")).primary._skillFamily;
            Assert.Contains((object)family, added);
            Assert.Same((object)game.Static("UltrakillV1.Modules.Skills", "PrimaryPiercerSkillDef"), (object)family.variants[0].skillDef);
            Assert.Contains((object)game.Static("UltrakillV1.Modules.Skills", "SpecialFeedbackerSkillDef"), added);
            var items = ((IEnumerable)game.Static("R2API.ItemAPI", "Added")).Cast<dynamic>().Select(i => (object)i.ItemDef).ToList();
            Assert.Equal(10, items.Count);
            // Assert.Equal on sequences compares order, so ByItem has to list its keys in the
            // order ItemAPI received them, and index 7 below depends on that.
            Assert.Equal(items, ((IDictionary)game.Static("UltrakillV1.Modules.ModItems", "ByItem")).Keys.Cast<object>());
            Func<string, string> text = token => (string)game.Type("RoR2.Language").GetMethod("GetString").Invoke(null, new object[] { token });
            Assert.Equal("V1", text((string)survivor.displayNameToken));
            Assert.Equal("Railgun", text(((dynamic)items[7]).nameToken));
        }

        [Fact]
        public void AutoSetupBuildsTheBundleThatTheNextLaunchLoads()
        {
            using var setup = new SetupMaker();
            // The folder is given one level too deep; the setup saves the game's own folder once it succeeds.
            WithSetup(setup, Path.Combine(setup.GameFolder, "ULTRAKILL_Data"), true, () =>
            {
                using (var game = new Launch())
                {
                    Assert.Contains("V1 assets Missing", game.Log.ToString());
                    var clock = Stopwatch.StartNew();
                    // Frames are pumped with short sleeps until the config entry holds the
                    // corrected folder or a minute passes, and the setup progresses while the
                    // launch keeps getting frames.
                    while ((string)game.Static(Setup, "UltrakillFolder").Value != setup.GameFolder && clock.Elapsed < TimeSpan.FromMinutes(1))
                    {
                        game.Frame();
                        Thread.Sleep(20);
                    }
                    Assert.Contains("[setup] Setup finished", game.Log.ToString());
                    // Assets are not loaded in the launch that built them, so BundlePath stays
                    // null here.
                    Assert.Null((object)game.Static(Setup, "BundlePath"));
                }

                // The window asks for a restart; the next launch finds the assets ready and loads them.
                using (var game = new Launch())
                {
                    string bundle = Path.Combine(setup.AssetFolder, "ultrakillv1.bundle");
                    // The second launch reads the same .cfg and finds the bundle in the configured
                    // asset folder.
                    Assert.Equal(bundle, (string)game.Static(Setup, "BundlePath"));
                    Assert.NotNull((object)game.Static("UltrakillV1.Modules.ModAssets", "MainAssetBundle"));
                    Assert.Contains("V1 assets ready (1, generated", game.Log.ToString());
                    Assert.Contains("[UltrakillV1] Loaded AssetBundle from " + bundle, game.Log.ToString());
                    Assert.EndsWith(SuccessLine, game.Log.ToString().TrimEnd());
                }
            });
        }

        [Fact]
        public void AWrongUltrakillFolderAsksThePlayerForIt()
        {
            using var setup = new SetupMaker();
            // The temporary root holds the game folder but is not the game folder itself, and
            // AutoSetup is off, so nothing starts by itself.
            WithSetup(setup, setup.Root, false, () =>
            {
                using var game = new Launch();
                // A few frames let the plug-in's update and GUI calls show the window.
                for (int i = 0; i < 3; i++) game.Frame();

                Assert.Contains("Setup window shown (Missing, asking the player for ULTRAKILL's folder)", game.Log.ToString());
                Assert.DoesNotContain("[setup]", game.Log.ToString());
                Assert.Null((object)game.Static(Setup, "BundlePath"));
                // The wrong folder stays in the config as written.
                Assert.Equal(setup.Root, (string)game.Static(Setup, "UltrakillFolder").Value);
            });
        }

        // The device stand-in (stubs/winmm) reads its output file from the process's environment.
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        [Fact]
        public void ASoundFromTheSoundsFolderReachesTheDeviceThroughTheMixer()
        {
            string sounds = Path.Combine(AppContext.BaseDirectory, "Sounds"), output = Path.GetTempFileName();
            // The clip stays between 0.125 and 0.375, so each of its 4410 samples (0.1 s at 44100
            // Hz) is still nonzero after mixing, which lets the polling loop count them.
            float[] clip = Enumerable.Range(0, 4410).Select(i => 0.25f + 0.125f * (float)Math.Sin(i / 10.0)).ToArray();
            Directory.CreateDirectory(sounds);
            File.WriteAllBytes(Path.Combine(sounds, "dash.wav"), Wav.Write16(clip, 1, 44100));
            // This is set before the launch starts the mixer, and overwrite 1 replaces any earlier
            // value.
            setenv("WINMM_STANDIN_OUT", output, 1);
            try
            {
                short[] played;
                using (var game = new Launch())
                {
                    Assert.Contains("Audio mixer started with 1 clips (1 from " + sounds + ", 0 from the bundle)", game.Log.ToString());
                    object source = Activator.CreateInstance(game.Type("UnityEngine.GameObject"), "source");
                    game.Type("UltrakillV1.Modules.ModSounds").GetMethod("Play").Invoke(null,
                        new object[] { game.Static("UltrakillV1.Modules.ModSounds", "Dash"), source, 1f, 1f });
                    var clock = Stopwatch.StartNew();
                    do
                    {
                        Thread.Sleep(50);
                        // The file is opened with ReadWrite sharing and read whole on each pass,
                        // since the device may still be writing to it.
                        using var stream = new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        var bytes = new byte[stream.Length];
                        stream.ReadExactly(bytes);
                        played = MemoryMarshal.Cast<byte, short>(bytes).ToArray();
                    } while (played.Count(s => s != 0) < clip.Length * 2 && clock.Elapsed < TimeSpan.FromSeconds(5));
                    game.Type("UnityEngine.Application").GetMethod("Quit").Invoke(null, null);
                }

                // Stereo frames: the mono clip in both channels, at the Dash cue's volume of 0.8.
                int start = Array.FindIndex(played, s => s != 0);
                // The first nonzero sample marks where the clip starts, and the whole stereo clip
                // has to fit after it.
                Assert.True(start >= 0 && start + clip.Length * 2 <= played.Length, "the clip did not reach the device");
                for (int i = 0; i < clip.Length; i++)
                {
                    // For the first sample, 0.25 * 32767 = 8191.75 rounds to 8192, and times 0.8
                    // gives 6553.6. Both channel shorts must then fall between 6551.6 and 6555.6.
                    float expected = (float)Math.Round(clip[i] * 32767f) * 0.8f;
                    Assert.InRange(played[start + i * 2], expected - 2, expected + 2);
                    Assert.InRange(played[start + i * 2 + 1], expected - 2, expected + 2);
                }
                // The sample right after the last frame has to be silence.
                Assert.Equal(0, played[start + clip.Length * 2]);
            }
            finally
            {
                // Cleared afterwards so later launches do not find this file name.
                setenv("WINMM_STANDIN_OUT", "", 1);
                Directory.Delete(sounds, true);
                File.Delete(output);
            }
        }
    }
}
