/*
 * Runs SetupCoordinator over a fresh SetupMaker for each test, since xUnit builds a new instance
 * per test and disposes it afterwards. One test waits on a background run by polling Phase, then
 * inspects the installed objects. One damages the bundle and then the recipe to see each status
 * Check reports. The theory causes one failure per case and checks the phase, the error key and
 * what is left in the asset folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UltrakillV1.Setup.Pipeline;
using UltrakillV1.Setup.Unity;
using Xunit;

namespace UltrakillV1.Tests
{
    public sealed class SetupCoordinatorTests : IDisposable
    {
        const string Output = "ultrakillv1.bundle";
        readonly SetupMaker _setup = new SetupMaker();

        public void Dispose() => _setup.Dispose();

        SetupCoordinator Coordinator() => new SetupCoordinator(_setup.RecipeFolder, _setup.AssetFolder, "0.3.0");

        [Fact]
        public void SetupBuildsInstallsAndVerifiesTheBundle()
        {
            var coordinator = Coordinator();
            Assert.Equal(AssetStatus.Missing, coordinator.Check().Status);
            // The run goes on in the background after Start returns true, so Phase is polled for
            // up to a minute.
            Assert.True(coordinator.Start(_setup.GameFolder));
            var clock = Stopwatch.StartNew();
            while (coordinator.Phase == SetupPhase.Running && clock.Elapsed < TimeSpan.FromMinutes(1)) Thread.Sleep(20);

            Assert.True(coordinator.Phase == SetupPhase.Succeeded, coordinator.ErrorKey + ": " + coordinator.ErrorDetail);
            // The optional cape step names an object the game bundle lacks, so it is the one
            // skipped step.
            Assert.Equal(1, coordinator.LastResult.SkippedOptional);
            var check = coordinator.Check();
            Assert.Equal(AssetStatus.Ready, check.Status);
            Assert.Equal("1", check.State.AssetVersion);
            Assert.True(File.Exists(Path.Combine(_setup.AssetFolder, AssetState.FileName)));
            // No .building file remains after success.
            Assert.False(File.Exists(Path.Combine(_setup.AssetFolder, Output + ".building")));
            Assert.Contains("Setup finished", File.ReadAllText(coordinator.LogPath));

            using var installed = new SourceBundles(_setup.AssetFolder);
            // Object 10 holds the skin bytes copied from the game texture, and object 11 begins
            // with a RIFF header written by the sound step.
            Assert.Equal(SetupMaker.Skin, FieldCopier.ReadBytes(installed.Read(Output, 10)["image data"]));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(installed.Read(Output, 11)["m_Script"].AsByteArray, 0, 4));
            var posed = new MeshVertexData(installed.Read(Output, 15)["m_VertexData"]);
            // The bake step's single bone moves each vertex by 2 on y, so vertex 1, which has y 1,
            // comes out at 3.
            for (int i = 0; i < 3; i++) Assert.Equal(SetupMaker.ArmY[i] + 2, posed.Get(MeshVertexData.Position, i, 1));
        }

        [Fact]
        public void CheckTellsChangedBundleChangedRecipeAndMissingRecipe()
        {
            var coordinator = Coordinator();
            coordinator.RunSync(_setup.GameFolder);
            Assert.Equal(SetupPhase.Succeeded, coordinator.Phase);
            string bundle = coordinator.Check().BundlePath;
            // Changing the last byte of the installed bundle is enough for Check to report it
            // Damaged.
            using (var file = File.OpenWrite(bundle)) { file.Position = file.Length - 1; file.WriteByte(0x5A); }
            Assert.Equal(AssetStatus.Damaged, coordinator.Check().Status);
            _setup.Recipe["assetVersion"] = "2";
            _setup.WriteRecipe();
            // With the recipe's asset version raised to 2, Check reports Outdated and still gives
            // the old bundle path.
            var outdated = coordinator.Check(false);
            Assert.Equal(AssetStatus.Outdated, outdated.Status);
            Assert.Equal(bundle, outdated.BundlePath);
            File.Delete(Path.Combine(_setup.RecipeFolder, "recipe.json"));
            Assert.Equal(AssetStatus.NotSupported, coordinator.Check().Status);
        }

        [Theory]
        [InlineData("no game", "setup.error.notfound")]
        [InlineData("no game bundle", "setup.error.gamefiles")]
        [InlineData("template changed", "setup.error.template")]
        [InlineData("second run", "setup.error.busy")]
        [InlineData("cancelled", "setup.error.cancelled")]
        public void FailedSetupEndsWithItsKey(string fault, string key)
        {
            var coordinator = Coordinator();
            string game = _setup.GameFolder;
            // Left by an interrupted run: cleared once the run holds the lock.
            string leftover = Path.Combine(_setup.AssetFolder, Output + ".building");
            Directory.CreateDirectory(_setup.AssetFolder);
            File.WriteAllText(leftover, "");
            FileStream running = null;
            switch (fault)
            {
                // The recipe folder is not a game folder.
                case "no game": game = _setup.RecipeFolder; break;
                case "no game bundle": File.Delete(_setup.GameBundle); break;
                // Replacing the recipe's template hash makes the template check fail.
                case "template changed": _setup.Recipe["templateSha256"] = new string('0', 64); _setup.WriteRecipe(); break;
                case "second run":
                    // Holding setup.lock with no sharing means the run never gets the lock, so the
                    // leftover file stays in place.
                    running = new FileStream(Path.Combine(_setup.AssetFolder, "setup.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    break;
                // Cancels from the log callback once the game has been found, so the cancellation
                // arrives mid-run.
                case "cancelled": coordinator.ExternalLog = line => { if (line.StartsWith("ULTRAKILL found")) coordinator.Cancel(); }; break;
            }
            // using accepts a null stream, and the lock is released only after RunSync returns.
            using (running) coordinator.RunSync(game);

            Assert.Equal(fault == "cancelled" ? SetupPhase.Cancelled : SetupPhase.Failed, coordinator.Phase);
            Assert.Equal(key, coordinator.ErrorKey);
            Assert.False(File.Exists(Path.Combine(_setup.AssetFolder, Output)));
            Assert.Equal(fault == "second run", File.Exists(leftover));
        }
    }
}
