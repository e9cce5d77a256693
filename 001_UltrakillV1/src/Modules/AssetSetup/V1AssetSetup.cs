// V1's asset step: it checks whether V1's assets are ready and, when they are not, offers the
// setup window. The setup itself is run by Setup.Pipeline.SetupCoordinator.
using System;
using System.Threading;
using UltrakillV1.Setup.Pipeline;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UltrakillV1.Modules.AssetSetup
{
    /// <summary>
    /// Static state machine for V1's asset setup. Init decides whether a bundle is usable, and
    /// worker threads verify the bundle and search for the game. Update runs each frame and turns
    /// the coordinator's phase into view changes. OnGUI draws the window. The volatile fields are
    /// written on worker threads and read on the main thread.
    /// </summary>
    public static class V1AssetSetup
    {
        /// <summary>
        /// These config entries are bound in Init. Until then they are null, but Update and OnGUI
        /// stay inert because _setupAvailable is still false.
        /// </summary>
        public static ConfigEntry<string> UltrakillFolder;
        public static ConfigEntry<string> AssetFolderOverride;
        public static ConfigEntry<bool> AutoSetup;
        public static ConfigEntry<bool> AllowAutomaticSearch;
        public static ConfigEntry<bool> ShowPrompt;
        public static ConfigEntry<string> LanguageOverride;

        /// <summary>
        /// When a file with this name sits beside the plugin DLL, Init uses it as the bundle and
        /// skips the setup pipeline entirely.
        /// </summary>
        public const string DevBundleName = "ultrakillv1.bundle";

        /// <summary>
        /// A null value means there is no usable bundle, and V1 falls back to placeholder visuals.
        /// </summary>
        public static string BundlePath { get; private set; }
        private static ManualLogSource _log;
        private static SetupCoordinator _coordinator;
        private static string _pluginFolder;
        /// <summary>
        /// Normalized game folder, coming from the config, the folder chooser or the background
        /// search. Null means no folder is known yet.
        /// </summary>
        private static volatile string _detectedGame;
        /// <summary>
        /// True while a search thread runs. It blocks a second search, hides the chooser and holds
        /// back both the automatic prompt and a pending auto-start.
        /// </summary>
        private static volatile bool _locating;
        /// <summary>
        /// Starts as Ready, so NeedsSetup stays false until InitSetup stores the real check result.
        /// The developer-bundle path leaves it at Ready.
        /// </summary>
        private static AssetStatus _status = AssetStatus.Ready;
        private static bool _promptedThisSession;
        /// <summary>
        /// A request to start the setup as soon as a folder is known and no search is running.
        /// Update consumes it once.
        /// </summary>
        private static bool _startWhenLocated;
        /// <summary>
        /// Selects the window page to draw. Hidden draws at most the corner button.
        /// </summary>
        private static View _view = View.Hidden;
        private static string _folderField = "";
        /// <summary>
        /// Validation message shown under the chooser. Null hides it.
        /// </summary>
        private static string _folderMessage;

        private static Rect _window;
        private static GUIStyle _text, _small, _title;
        private static Texture2D _barFill, _barBack;
        /// <summary>
        /// False until InitSetup has built the coordinator. Any UI exception sets it back to false,
        /// which turns off Update and the window for the rest of the session.
        /// </summary>
        private static bool _setupAvailable;
        /// <summary>
        /// SetupText key used as the failure heading. The template and recipe keys make DrawFailed
        /// non-retryable.
        /// </summary>
        private static string _errorKey;
        /// <summary>
        /// Switches the chooser hint from offering a search to saying nothing was found, once a
        /// search has finished.
        /// </summary>
        private static volatile bool _searchDone;

        public static void Init(ConfigFile config, ManualLogSource log)
        {
            _log = log;

            UltrakillFolder = config.Bind("Asset Setup", "UltrakillFolder", "", "ULTRAKILL's installation folder (the one containing ULTRAKILL.exe). Filled in when you choose it in the setup window.");
            AssetFolderOverride = config.Bind("Asset Setup", "AssetFolder", "", "Where the assets generated from ULTRAKILL are stored. Empty = %LOCALAPPDATA%\\Lanvira\\UltrakillV1Survivor (shared by all mod manager profiles).");
            AutoSetup = config.Bind("Asset Setup", "AutoSetup", false, "Generate the assets at startup without opening the window. Uses UltrakillFolder; searches the PC only if AllowAutomaticSearch is also true.");
            AllowAutomaticSearch = config.Bind("Asset Setup", "AllowAutomaticSearch", false, "Allow the mod to look for ULTRAKILL on this PC by itself (Steam libraries and common game folders). Off by default: the mod only searches when you press 'Search my PC for ULTRAKILL' in the setup window.");
            ShowPrompt = config.Bind("Asset Setup", "ShowSetupPrompt", true, "Open the setup window on the title screen when V1's assets are missing or outdated. A small button stays available either way.");
            LanguageOverride = config.Bind("Asset Setup", "Language", "auto", new ConfigDescription("Language of the setup window.", new AcceptableValueList<string>("auto", "en", "it")));
            // The language is copied into SetupText once, here at startup.
            SetupText.Language = LanguageOverride.Value;

            // Both the developer bundle and the pipeline folder are resolved relative to the
            // plugin DLL's folder.
            _pluginFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Developer bundle next to the plugin: the fast path for anyone working on this mod.
            var dev = System.IO.Path.Combine(_pluginFolder, DevBundleName);
            if (System.IO.File.Exists(dev))
            {
                BundlePath = dev;
                _log.LogInfo("Using the developer bundle next to the plugin: " + dev);
                // Returning here leaves _setupAvailable false and _status Ready, so Update and
                // OnGUI do nothing for the whole session.
                return;
            }

            // An exception from building the coordinator or from the first Check disables the
            // setup and clears BundlePath. V1 still loads, with placeholders.
            try
            {
                InitSetup();
            }
            catch (Exception ex)
            {
                _setupAvailable = false;
                BundlePath = null;
                _log.LogError("Asset setup unavailable (" + ex.GetType().Name + ": " + ex.Message + "). V1 uses placeholder visuals; reinstall the mod.");
            }
        }

        private static void InitSetup()
        {
            var pipelineDir = System.IO.Path.Combine(_pluginFolder, "UltrakillV1.Setup");
            // A blank or whitespace-only override falls back to SetupPaths' default, which
            // receives a folder inside the BepInEx cache. Any other value is used trimmed.
            var assetFolder = string.IsNullOrWhiteSpace(AssetFolderOverride.Value)
                ? SetupPaths.DefaultAssetFolder(System.IO.Path.Combine(BepInEx.Paths.CachePath, "UltrakillV1Survivor"))
                : AssetFolderOverride.Value.Trim();

            _coordinator = new SetupCoordinator(pipelineDir, assetFolder, "0.3.0");
            // Coordinator log lines are forwarded into the BepInEx log with a [setup] prefix.
            _coordinator.ExternalLog = l => _log.LogInfo("[setup] " + l);

            // This is set before the first Check. If Check throws, Init's catch sets it back to
            // false.
            _setupAvailable = true;

            // This quick check runs on the main thread. The slower Check(true) is left to
            // VerifyInBackground.
            var check = _coordinator.Check();
            _status = check.Status;
            switch (check.Status)
            {
                // The Ready bundle is used at once. The background verification can still
                // downgrade _status afterwards.
                case AssetStatus.Ready:
                    BundlePath = check.BundlePath;
                    _log.LogInfo("V1 assets ready (" + check.State.AssetVersion + ", generated " + check.State.CreatedUtc + ")");
                    VerifyInBackground();
                    return;
                case AssetStatus.Outdated:
                    // An outdated bundle is still loaded until it is rebuilt, but only if its file
                    // still exists.
                    BundlePath = System.IO.File.Exists(check.BundlePath) ? check.BundlePath : null;
                    break;
                // Setup files are missing, so the window opens straight on the Failed page.
                // DrawFailed's retryable check excludes the template error, so only close and
                // open-log remain.
                case AssetStatus.NotSupported:
                    _log.LogError("The mod's setup files are missing (" + check.Detail + "). Reinstall the mod.");
                    _view = View.Failed;
                    SetError("setup.error.template");
                    return;
            }

            // Outdated and every status without its own case above, such as Damaged, fall through
            // to here.
            _log.LogWarning("V1 assets " + check.Status + " (" + check.Detail + "). V1 uses placeholder visuals until the setup runs (title screen).");
            // AutoSetup becomes startWhenFound, so a known or found folder starts the rebuild
            // without a window. OnGUI also skips the automatic prompt when AutoSetup is on.
            UseSavedFolderOrSearch(AutoSetup.Value);
        }

        private static void SetError(string key)
        {
            _errorKey = key;
        }

        /// <summary>
        /// Runs only after a Ready quick check. If verification fails, the worker thread downgrades
        /// _status, and the main thread then sees NeedsSetup become true and offers the prompt or
        /// the corner button.
        /// </summary>
        private static void VerifyInBackground()
        {
            // Checksums of the final bundle, off-thread: never in the title screen's first frames.
            new Thread(() =>
            {
                try
                {
                    var check = _coordinator.Check(true);
                    if (check.Status != AssetStatus.Ready)
                    {
                        _status = check.Status;
                        _log.LogWarning("V1 assets failed verification (" + check.Detail + "); the setup will offer to rebuild them.");
                        // Passing false means a failed verification never starts a rebuild by
                        // itself; the player has to confirm it in the window.
                        UseSavedFolderOrSearch(false);
                    }
                }
                catch (Exception ex)
                {
                    // A verification error is only logged. _status stays Ready and the bundle
                    // stays in use.
                    _log.LogWarning("Asset verification error: " + ex.Message);
                }
            })
            { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
        }

        // Folder from the config (or already provided at the call site), else a search only when
        // the player gave permission. With neither, the prompt asks the player for the folder.
        private static void UseSavedFolderOrSearch(bool startWhenFound)
        {
            // A null from Normalize is treated as having no usable saved folder.
            var saved = GameLocator.Normalize(UltrakillFolder.Value);
            if (saved != null)
            {
                _detectedGame = saved;
                // No thread is involved here, so Update consumes the start request on the next
                // frame.
                _startWhenLocated = startWhenFound;
            }
            else if (AllowAutomaticSearch.Value)
            {
                LocateInBackground(startWhenFound);
            }
            // else: the window stays in the "choose the folder" stage; nothing on the PC is scanned.
        }

        private static void LocateInBackground(bool startWhenFound)
        {
            // A second call while a search is running is ignored, along with its startWhenFound
            // value.
            if (_locating)
            {
                return;
            }
            // _locating is raised before _startWhenLocated is set, so Update cannot consume the
            // start request before the search has finished.
            _locating = true;
            _startWhenLocated = startWhenFound;
            new Thread(() =>
            {
                try
                {
                    _searchDone = false;
                    // The saved config folder is passed as a hint. The result, which may be null,
                    // replaces _detectedGame.
                    _detectedGame = _coordinator.LocateGame(UltrakillFolder.Value);
                    _log.LogInfo(_detectedGame != null ? "ULTRAKILL found by the search the player asked for" : "ULTRAKILL not found by the search the player asked for");
                }
                catch (Exception ex)
                {
                    _log.LogWarning("ULTRAKILL search failed: " + ex.Message);
                }
                finally
                {
                    // The finally block clears both flags even after an exception. This lets
                    // Update resolve a pending start and lets the window show the chooser with the
                    // "none found" hint.
                    _searchDone = true;
                    _locating = false;
                }
            })
            { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
        }

        // Called every frame. Nothing here may throw: one broken frame would otherwise
        // repeat every frame; the whole UI path is guarded and disables itself on failure.
        public static void Update()
        {
            // Nothing to poll before the coordinator exists or after a UI error has disabled the
            // setup.
            if (!_setupAvailable)
            {
                return;
            }
            try
            {
                // Example: AutoSetup is on, no folder is saved and search is allowed. The flag
                // waits while the search runs. If the game was found and assets still need setup,
                // the rebuild starts; otherwise the flag is simply cleared.
                if (_startWhenLocated && !_locating)
                {
                    _startWhenLocated = false;
                    if (_detectedGame != null && NeedsSetup)
                    {
                        StartSetup(_detectedGame);
                    }
                }

                // A folder chosen in the picker arrives here on the main thread and overwrites the
                // text field.
                var picked = FolderPicker.TakeResult();
                if (picked != null)
                {
                    _folderField = picked;
                }

                // While the Running page is shown, the coordinator's phase is polled. Succeeded
                // leads to Done, and any other finished phase is shown as a failure with the
                // coordinator's error key.
                if (_view == View.Running && _coordinator.Phase != SetupPhase.Running)
                {
                    if (_coordinator.Phase == SetupPhase.Succeeded)
                    {
                        _view = View.Done;
                        // Marking the status Ready makes NeedsSetup false, so the corner button
                        // disappears.
                        _status = AssetStatus.Ready;
                        if (!string.IsNullOrEmpty(_coordinator.GameFolder))
                        {
                            // The folder the coordinator actually used is saved so later launches
                            // find it without asking.
                            UltrakillFolder.Value = _coordinator.GameFolder;
                        }
                    }
                    else
                    {
                        _view = View.Failed;
                        SetError(_coordinator.ErrorKey);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError("Asset setup UI error: " + ex);
                _setupAvailable = false; // hide the button; V1 keeps running without it
            }
        }

        /// <summary>
        /// True only for an available setup whose status is neither Ready nor NotSupported, for
        /// example Outdated or Damaged.
        /// </summary>
        private static bool NeedsSetup
        {
            get { return _setupAvailable && _status != AssetStatus.Ready && _status != AssetStatus.NotSupported; }
        }

        private static void StartSetup(string folder)
        {
            // If the coordinator refuses to start, the view stays as it was, so the current page
            // stays on screen.
            if (_coordinator == null || !_coordinator.Start(folder))
            {
                return;
            }
            _view = View.Running;
        }

        // ------------------------------------------------------------------ UI

        public static void OnGUI()
        {
            if (_view == View.Hidden && !NeedsSetup)
            {
                return;
            }
            // Away from the title scene only the Running and Done pages are drawn, so a rebuild
            // stays visible there. The prompt, the Failed page and the corner button appear only
            // on the title screen.
            if (SceneManager.GetActiveScene().name != "title" && _view != View.Running && _view != View.Done)
            {
                return;
            }
            try
            {
                // Styles are built lazily inside OnGUI because Unity's GUI skin is only usable
                // during OnGUI.
                EnsureStyles();

                // The automatic prompt opens at most once per session. It needs ShowPrompt on,
                // AutoSetup off and no search running, so a running search delays it to a later
                // frame.
                if (_view == View.Hidden && !_promptedThisSession && ShowPrompt.Value && !_locating && !AutoSetup.Value)
                {
                    _promptedThisSession = true;
                    _view = View.Prompt;
                    _log.LogInfo("Setup window shown (" + _status + (_detectedGame != null ? ", saved ULTRAKILL folder)" : ", asking the player for ULTRAKILL's folder)"));
                    // The field is prefilled with the detected folder, or else the saved config
                    // value.
                    _folderField = _detectedGame ?? UltrakillFolder.Value ?? "";
                }

                if (_view == View.Hidden)
                {
                    // The corner button sits at the bottom left, 52 pixels above the screen's
                    // bottom edge.
                    if (NeedsSetup && GUI.Button(new Rect(16, Screen.height - 52, 300, 36), SetupText.Get("corner")))
                    {
                        _view = View.Prompt;
                        _folderField = _detectedGame ?? UltrakillFolder.Value ?? "";
                    }
                    return;
                }

                // A translucent overlay dims the whole screen behind the window.
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _dim);
                // Width is 640, or the screen width minus 40 on narrow screens (a 600-pixel screen
                // gives 560). The top edge sits at 18% of the screen height, and height 0 lets
                // GUILayout size the window from its content.
                float width = Mathf.Min(640, Screen.width - 40);
                _window = new Rect((Screen.width - width) / 2f, Screen.height * 0.18f, width, 0);
                // The rect is rebuilt every frame, so the window stays centred rather than keeping
                // any drag.
                _window = GUILayout.Window(350881, _window, DrawWindow, SetupText.Get("title"), _windowStyle, GUILayout.Width(width));
            }
            catch (Exception ex)
            {
                _log.LogError("Asset setup window error: " + ex);
                _view = View.Hidden;
                _setupAvailable = false; // never draw again this session; the next frame must not repeat this
            }
        }

        private static void DrawWindow(int id)
        {
            GUILayout.Space(6);
            // There is no Hidden case because OnGUI has already returned before drawing the window
            // for that view.
            switch (_view)
            {
                case View.Prompt:
                    DrawPrompt();
                    break;
                case View.Running:
                    DrawRunning();
                    break;
                case View.Done:
                    DrawDone();
                    break;
                case View.Failed:
                    DrawFailed();
                    break;
            }
            GUILayout.Space(4);
        }

        private static void DrawPrompt()
        {
            // The intro text depends on the status: Outdated, Damaged, or the generic intro for
            // anything else.
            GUILayout.Label(SetupText.Get(_status == AssetStatus.Outdated ? "intro.outdated" : _status == AssetStatus.Damaged ? "intro.damaged" : "intro"), _text);
            GUILayout.Label(SetupText.Get("intro.fallback"), _small);
            GUILayout.Space(8);

            // While a search runs, only a progress line is shown, and the Later and Never buttons
            // are withheld.
            if (_locating)
            {
                GUILayout.Label(SetupText.Get("stage.locate") + "…", _text);
                return;
            }
            else if (_detectedGame != null)
            {
                GUILayout.Label(SetupText.Get("found") + "  " + _detectedGame, _small);
                GUILayout.Space(8);
                GUILayout.BeginHorizontal();
                if (GUILayout.Button(SetupText.Get("start"), GUILayout.Height(34))) StartSetup(_detectedGame);
                if (GUILayout.Button(SetupText.Get("other.folder"), GUILayout.Height(34), GUILayout.Width(200)))
                {
                    // Forgets the detected folder (but not the config value) and resets the hint,
                    // so the chooser is drawn on the next frame.
                    _detectedGame = null;
                    _searchDone = false;
                }
                GUILayout.EndHorizontal();
            }
            else
            {
                DrawFolderChooser();
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(SetupText.Get("later"), GUILayout.Height(30), GUILayout.Width(130))) _view = View.Hidden;
            // Never turns off ShowPrompt for future sessions. The corner button still appears
            // while NeedsSetup is true.
            if (GUILayout.Button(SetupText.Get("never"), GUILayout.Height(30), GUILayout.Width(160))) { ShowPrompt.Value = false; _view = View.Hidden; }
            GUILayout.EndHorizontal();
        }

        private static void DrawFolderChooser()
        {
            GUILayout.Label(SetupText.Get("choose"), _text);

            GUILayout.BeginHorizontal();
            _folderField = GUILayout.TextField(_folderField ?? "", GUILayout.Height(28));
            // Browse is disabled while the picker is open so a second dialog cannot open.
            // GUI.enabled is then restored so the following controls stay clickable.
            GUI.enabled = !FolderPicker.IsOpen;
            if (GUILayout.Button(SetupText.Get("browse"), GUILayout.Width(110), GUILayout.Height(28)))
            {
                FolderPicker.Open(SetupText.Get("choose"));
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            if (FolderPicker.IsOpen)
            {
                GUILayout.Label(SetupText.Get("browse.hint"), _small);
            }
            if (_folderMessage != null) GUILayout.Label(_folderMessage, _small);

            if (GUILayout.Button(SetupText.Get("use.folder"), GUILayout.Height(32)))
            {
                // The typed or picked path must pass Normalize. A valid path is saved to the
                // config before the setup starts.
                var normalized = GameLocator.Normalize(_folderField);
                if (normalized == null)
                {
                    _folderMessage = SetupText.Get("invalid.folder");
                }
                else
                {
                    _folderMessage = null;
                    _detectedGame = normalized;
                    UltrakillFolder.Value = normalized;
                    StartSetup(normalized);
                }
            }

            GUILayout.Space(10);
            GUILayout.Label(SetupText.Get(_searchDone ? "search.none" : "search.offer"), _small);
            if (GUILayout.Button(SetupText.Get("search.button"), GUILayout.Height(30)))
            {
                // A manual search never auto-starts the rebuild. It only fills the folder, and the
                // player then presses Start. While a search is already running the call is
                // ignored.
                LocateInBackground(false);
            }
        }

        private static void DrawRunning()
        {
            GUILayout.Label(SetupText.Get("running"), _text);
            GUILayout.Space(6);
            var bar = GUILayoutUtility.GetRect(10, 22, GUILayout.ExpandWidth(true));
            GUI.DrawTexture(bar, _barBack);
            // Progress is clamped to 0..1 for the bar. For example, 0.45 fills 45% of the width,
            // and the label shows 45%.
            GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * Mathf.Clamp01((float)_coordinator.Progress), bar.height), _barFill);
            GUILayout.Label(SetupText.Get(_coordinator.StageKey) + "  (" + Mathf.RoundToInt((float)_coordinator.Progress * 100f) + "%)", _small);
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // Cancel only asks the coordinator to stop. Update switches the view once the phase
            // leaves Running.
            if (GUILayout.Button(SetupText.Get("cancel"), GUILayout.Width(130), GUILayout.Height(30))) _coordinator.Cancel();
            GUILayout.EndHorizontal();
        }

        private static void DrawDone()
        {
            GUILayout.Label(SetupText.Get("done"), _title);
            var result = _coordinator.LastResult;
            // Skipped optional items and changed sources each add a note. A null result adds
            // neither.
            if (result != null && result.SkippedOptional > 0)
            {
                GUILayout.Label(SetupText.Get("done.warnings"), _small);
            }
            if (result != null && result.ChangedSources > 0)
            {
                GUILayout.Label(SetupText.Get("done.changed"), _small);
            }
            GUILayout.Space(8);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(SetupText.Get("quit"), GUILayout.Height(32))) Application.Quit();
            if (GUILayout.Button(SetupText.Get("close"), GUILayout.Height(32), GUILayout.Width(130))) _view = View.Hidden;
            GUILayout.EndHorizontal();
        }

        private static void DrawFailed()
        {
            // Falls back to the unexpected-error text when no error key was recorded.
            GUILayout.Label(SetupText.Get(_errorKey ?? "setup.error.unexpected"), _title);
            GUILayout.Label(SetupText.Get("failed"), _small);
            if (_coordinator != null && !string.IsNullOrEmpty(_coordinator.ErrorDetail))
            {
                GUILayout.Label(_coordinator.ErrorDetail, _small);
            }
            GUILayout.Space(6);
            // Template and recipe errors, and a disabled setup, cannot be retried; only the log
            // and Close buttons remain.
            var retryable = _setupAvailable && _errorKey != "setup.error.template" && _errorKey != "setup.error.recipe";
            // The chooser is offered again when the game was not found or no folder is known, and
            // replaced by a progress line during a search.
            if (retryable && (_errorKey == "setup.error.notfound" || _detectedGame == null))
            {
                if (_locating)
                {
                    GUILayout.Label(SetupText.Get("stage.locate") + "…", _text);
                }
                else
                {
                    DrawFolderChooser();
                }
            }
            GUILayout.BeginHorizontal();
            // Retry reuses the last known folder, and is hidden while a search is running.
            if (retryable && _detectedGame != null && !_locating && GUILayout.Button(SetupText.Get("retry"), GUILayout.Height(32))) StartSetup(_detectedGame);
            if (_coordinator != null && System.IO.File.Exists(_coordinator.LogPath) && GUILayout.Button(SetupText.Get("open.log"), GUILayout.Height(32), GUILayout.Width(130)))
            {
                // The log path becomes a file URL by turning backslashes into forward slashes.
                Application.OpenURL("file:///" + _coordinator.LogPath.Replace('\\', '/'));
            }
            if (GUILayout.Button(SetupText.Get("close"), GUILayout.Height(32), GUILayout.Width(130))) _view = View.Hidden;
            GUILayout.EndHorizontal();
        }

        private enum View { Hidden, Prompt, Running, Done, Failed }

        private static Texture2D _dim;
        private static GUIStyle _windowStyle;

        private static void EnsureStyles()
        {
            // All styles and textures are created together, so checking _text alone tells whether
            // they exist.
            if (_text != null)
            {
                return;
            }
            _text = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 15 };
            _small = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 13 };
            _small.normal.textColor = new Color(0.80f, 0.82f, 0.86f);
            _title = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 17, fontStyle = FontStyle.Bold };
            _barFill = Solid(new Color(0.85f, 0.15f, 0.12f));
            _barBack = Solid(new Color(0.20f, 0.20f, 0.23f));
            // The dimming overlay is black at 60% opacity.
            _dim = Solid(new Color(0f, 0f, 0f, 0.6f));

            // A 16x16 window background with a 2-pixel red edge around a nearly opaque dark
            // centre. Point filtering keeps the edge sharp when the texture is scaled.
            var border = new Texture2D(16, 16);
            border.filterMode = FilterMode.Point;
            for (var y = 0; y < 16; y++)
            {
                for (var x = 0; x < 16; x++)
                {
                    var edge = x < 2 || y < 2 || x > 13 || y > 13;
                    border.SetPixel(x, y, edge ? new Color(0.75f, 0.12f, 0.10f, 1) : new Color(0.06f, 0.06f, 0.07f, 0.98f));
                }
            }
            border.Apply();
            _windowStyle = new GUIStyle(GUI.skin.window) { border = new RectOffset(3, 3, 3, 3), padding = new RectOffset(16, 16, 34, 14), fontSize = 16, fontStyle = FontStyle.Bold };
            // Every style state gets the same background and white text, so the window looks the
            // same whether focused, hovered or pressed.
            foreach (var state in new[] { _windowStyle.normal, _windowStyle.onNormal, _windowStyle.focused, _windowStyle.onFocused, _windowStyle.active, _windowStyle.onActive, _windowStyle.hover, _windowStyle.onHover })
            {
                state.background = border;
                state.textColor = Color.white;
            }
            _text.normal.textColor = new Color(0.95f, 0.95f, 0.96f);
            _title.normal.textColor = Color.white;
        }

        /// <summary>
        /// A 1x1 texture that DrawTexture stretches over any rect, giving a solid colour.
        /// </summary>
        private static Texture2D Solid(Color color)
        {
            var tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, color);
            tex.Apply();
            return tex;
        }
    }
}
