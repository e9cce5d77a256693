/*
 * Runs the asset setup as one sequence: create the asset folder, open the log, take an exclusive
 * lock file, load the recipe and recover earlier install state. It then checks free disk space,
 * finds the game, builds into a temporary file, installs that file with a state record, and
 * re-checks everything on disk. Start runs this on a background thread and RunSync runs it on the
 * caller's; both create the cancellation source that Run needs. The worker publishes Phase,
 * Progress and StageKey for pollers, and every failure flows through Fail into ErrorKey,
 * ErrorDetail and a final phase.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UltrakillV1.Setup.Recipe;

namespace UltrakillV1.Setup.Pipeline
{
    /// <summary>Phases of the setup coordinator (readable without locking).</summary>
    public enum SetupPhase { Idle, Checking, Running, Succeeded, Failed, Cancelled }

    /// <summary>
    /// Orchestrates the whole setup: recover → locate game → build → install → verify.
    /// UI code polls Progress/Stage from any thread; the actual work runs on a background thread.
    /// </summary>
    public sealed class SetupCoordinator
    {
        public const string LogFileName = "setup.log";
        /// <summary>Required free space on the asset drive: 100 MB.</summary>
        private const long RequiredFreeBytes = 100L << 20;

        public readonly string RecipeFolder;
        public readonly string AssetFolder;
        public readonly string ModVersion;

        public volatile SetupPhase Phase = SetupPhase.Idle;
        /// <summary>
        /// Backing field for Progress, touched only through Interlocked so the double is read and
        /// written as one unit.
        /// </summary>
        private double _progress;
        public double Progress
        {
            // CompareExchange with equal compare and new values never changes the field; it just
            // returns the current value atomically.
            get => Interlocked.CompareExchange(ref _progress, 0.0, 0.0);
            private set => Interlocked.Exchange(ref _progress, value);
        }
        public volatile string StageKey = "";
        public string? ErrorKey { get; private set; }
        public string? ErrorDetail { get; private set; }
        public BuildResult? LastResult { get; private set; }
        public string? GameFolder { get; private set; }
        public string LogPath => Path.Combine(AssetFolder, LogFileName);

        /// <summary>
        /// When true, Run passes the chosen folder to GameLocator.Find; otherwise it only applies
        /// GameLocator.Normalize to that folder.
        /// </summary>
        public bool AllowAutoDetect;

        /// <summary>
        /// Created fresh by Start or RunSync for each run, so Cancel before either has run does
        /// nothing.
        /// </summary>
        private CancellationTokenSource? _cancel;
        private StreamWriter? _log;
        /// <summary>
        /// Serializes log writes coming from the worker and other threads, and guards opening and
        /// closing the writer.
        /// </summary>
        private readonly object _logGate = new object();
        public Action<string> ExternalLog = _ => { };        // mod console, can be replaced/disposed

        public SetupCoordinator(string recipeFolder, string assetFolder, string modVersion)
        {
            RecipeFolder = recipeFolder; AssetFolder = assetFolder; ModVersion = modVersion;
        }

        /// <summary>Startup check: hash everything on disk against the state file.</summary>
        public AssetCheck Check(bool fullHash = true) => AssetDetector.Check(RecipeFolder, AssetFolder, fullHash);

        public string? LocateGame(string? preferred) => GameLocator.Find(preferred, Log);

        /// <summary>Starts the setup on a background thread. Only one setup at a time; UI reads Phase/Progress to update.</summary>
        public bool Start(string gameFolder)
        {
            // Returns false only while the phase is Running; a succeeded, failed or cancelled
            // setup can be started again.
            if (Phase == SetupPhase.Running) return false;
            Phase = SetupPhase.Running; Progress = 0; StageKey = "stage.check";
            // Clears the previous run's error so pollers do not see it during the new run.
            ErrorKey = ErrorDetail = null;
            _cancel = new CancellationTokenSource();
            // A background thread does not keep the process alive, and the lowered priority makes
            // it yield to other threads.
            var thread = new Thread(() => Run(gameFolder)) { IsBackground = true, Name = "UltrakillV1 asset setup", Priority = ThreadPriority.BelowNormal };
            thread.Start();
            return true;
        }

        /// <summary>For tools/tests: runs synchronously on the calling thread.</summary>
        public void RunSync(string gameFolder)
        {
            // Unlike Start, this does not check for a running setup and leaves Progress, StageKey
            // and the error fields as they were.
            Phase = SetupPhase.Running;
            _cancel = new CancellationTokenSource();
            Run(gameFolder);
        }

        public void Cancel() => _cancel?.Cancel();

        private void Run(string preferredFolder)
        {
            FileStream? lockFile = null;
            var sw = Stopwatch.StartNew();
            try
            {
                // The folder must exist before OpenLog, since the log file lives inside it.
                try { Directory.CreateDirectory(AssetFolder); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is ArgumentException)
                {
                    throw new SetupException("setup.error.write", "Cannot create the asset folder " + AssetFolder + ": " + ex.Message, ex);
                }
                OpenLog();
                Log($"ULTRAKILL V1 Survivor asset setup — mod {ModVersion}, {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
                try
                {
                    // FileShare.None makes any second open of this file fail with IOException
                    // while this handle is held, and that failure is reported as busy.
                    lockFile = new FileStream(Path.Combine(AssetFolder, "setup.lock"),
                        FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) { throw new SetupException("setup.error.busy", "Another setup is already running (another game instance?)", null); }
                Recipe.Recipe recipe;
                try { recipe = Recipe.Recipe.Load(RecipeFolder); }
                catch (Exception ex) { throw new SetupException("setup.error.template", "The mod's setup files are missing or damaged: " + ex.Message, ex); }

                AssetInstaller.Recover(AssetFolder, recipe.OutputFile, Log);

                try
                {
                    var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(AssetFolder))!);
                    // A drive that is not ready skips the check. The shift converts bytes to whole
                    // megabytes, so 52,428,800 free bytes are reported as 50 MB, below the
                    // 104,857,600-byte minimum.
                    if (drive.IsReady && drive.AvailableFreeSpace < RequiredFreeBytes)
                        throw new SetupException("setup.error.disk",
                            $"Only {drive.AvailableFreeSpace >> 20} MB free on {drive.Name}", null);
                }
                catch (ArgumentException) { /* unusual path: skip the check */ }

                StageKey = "stage.locate";
                GameFolder = AllowAutoDetect ? GameLocator.Find(preferredFolder, Log) : GameLocator.Normalize(preferredFolder);
                // The message adds a hint only when a folder was supplied, saying that folder was
                // not accepted.
                if (GameFolder == null)
                    throw new SetupException("setup.error.notfound",
                        "ULTRAKILL installation not found" + (string.IsNullOrEmpty(preferredFolder) ? "" : " (chosen folder: not an ULTRAKILL folder)"), null);
                string buildId = GameLocator.BuildId(GameFolder);
                // An empty build id is logged as unknown.
                Log($"ULTRAKILL found (Steam build {(buildId == "" ? "unknown" : buildId)}; recipe made with build {recipe.GameBuildId})");

                // The build writes to the output name plus ".building" in the asset folder, and
                // Install receives this path once the build succeeds.
                string outTmp = Path.Combine(AssetFolder, recipe.OutputFile + ".building");
                // The builder reports through this callback, which writes Progress and StageKey
                // directly for pollers; the token lets Cancel reach the build.
                var progress = new BuildProgress { Report = (f, s) => { Progress = f; StageKey = s; }, Log = Log, Cancel = _cancel!.Token };
                var result = new AssetBuilder().Build(recipe, GameFolder, outTmp, progress);
                LastResult = result;
                foreach (var w in result.Warnings) Log("WARN " + w);
                // A failed result without its own key is reported as setup.error.unexpected.
                if (!result.Success) throw new SetupException(result.ErrorKey ?? "setup.error.unexpected", result.ErrorDetail, null);

                // Progress jumps to 0.96 here and reaches 1.0 only after verification passes.
                StageKey = "stage.install"; Progress = 0.96;
                var state = new AssetState
                {
                    AssetVersion = recipe.AssetVersion,
                    RecipeSha256 = AssetDetector.RecipeSha(RecipeFolder),
                    BundleFile = recipe.OutputFile,
                    ModVersion = ModVersion,
                    CreatedUtc = DateTime.UtcNow.ToString("o"),
                    GameUnityVersion = result.GameUnityVersion,
                    GameBuildId = buildId,
                    ChangedSources = result.ChangedSources,
                    SkippedOptional = result.SkippedOptional,
                    Warnings = result.Warnings,
                };
                AssetInstaller.Install(outTmp, AssetFolder, state, Log);
                StageKey = "stage.verify";
                // Re-hashes the files with the default full hash; any status other than Ok fails
                // the run as a write error.
                var check = Check();
                if (check.Status != AssetStatus.Ok) throw new SetupException("setup.error.write", "Verification after install failed: " + check.Detail, null);
                Progress = 1.0; StageKey = "stage.done";
                Log($"Setup finished in {sw.Elapsed.TotalSeconds:F1}s");
                // Set last, so a poller that sees Succeeded also sees Progress at 1.0 and
                // LastResult filled in.
                Phase = SetupPhase.Succeeded;
            }
            catch (SetupException ex) { Fail(ex.Key, ex.Message); }
            catch (OperationCanceledException) { Fail("setup.error.cancelled", "Cancelled"); }
            catch (Exception ex) { Log("ERROR " + ex); Fail("setup.error.unexpected", ex.GetType().Name + ": " + ex.Message); }
            finally
            {
                // Releasing the handle first lets the delete go through, and a failed delete is
                // ignored. The log closes last, so the FAILED line written by Fail in the catch
                // blocks still reaches the file.
                lockFile?.Dispose();
                try { File.Delete(Path.Combine(AssetFolder, "setup.lock")); } catch (Exception) { }
                CloseLog();
            }
        }

        private void Fail(string key, string detail)
        {
            // Phase is written after the error fields, so a poller that sees Failed or Cancelled
            // finds the key and detail already set.
            ErrorKey = key; ErrorDetail = detail; Log("FAILED [" + key + "] " + detail);
            // A cancel ends as Cancelled, whether the builder or the coordinator saw it.
            Phase = key == "setup.error.cancelled" ? SetupPhase.Cancelled : SetupPhase.Failed;
        }

        private void OpenLog()
        {
            // Overwrites the previous run's log, and AutoFlush pushes each line to disk as it is
            // written. If the file cannot be opened, Log keeps forwarding to ExternalLog only.
            lock (_logGate) { try { _log = new StreamWriter(LogPath, false) { AutoFlush = true }; } catch (IOException) { _log = null; } }
        }
        private void CloseLog() { lock (_logGate) { _log?.Dispose(); _log = null; } }

        public void Log(string line)
        {
            // Each line gets a local-time stamp, and write errors are swallowed so logging cannot
            // abort the setup.
            lock (_logGate) { try { _log?.WriteLine($"[{DateTime.Now:HH:mm:ss}] {line}"); } catch (IOException) { } }
            // Exceptions from the external sink are ignored as well, so a broken console cannot
            // stop the file log or the run.
            try { ExternalLog(line); } catch (Exception) { }
        }
    }
}
