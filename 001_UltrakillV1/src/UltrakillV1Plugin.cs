/*
 * The BepInEx entry point for the survivor mod. Awake stores a static instance, then initializes
 * config, tokens, damage types, network and loadout modules, asset setup, assets, sounds, items,
 * catalog, prefabs, skills and hooks in a fixed order. Asset setup failure is caught and latched
 * in _setupBroken, and the rest of Awake still runs. Update, LateUpdate and OnGUI forward to asset
 * setup each frame until any call throws, which sets the flag for good; ModSounds.Update runs
 * regardless. OnDestroy shuts down the audio mixer.
 */
using BepInEx;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Hooks;
using UltrakillV1.Modules;
using UnityEngine;
using UltrakillV1.Modules.AssetSetup;

namespace UltrakillV1
{
    /// <summary>
    /// The network compatibility attribute requires every player to run this mod at the same
    /// version.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.EveryoneMustHaveMod, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    public class UltrakillV1Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// These constants feed the BepInPlugin attribute above.
        /// </summary>
        public const string PluginGUID = "com.ultrakill.v1survivor";
        public const string PluginName = "UltrakillV1Survivor";
        public const string PluginVersion = "0.3.0";

        // Once asset setup fails, the per-frame setup callbacks below are skipped.
        private bool _setupBroken;

        // Static Instance accessor so MonoBehaviours can easily reach the BepInEx plugin
        public static UltrakillV1Plugin Instance { get; private set; }

        private void Awake()
        {
            // Instance is assigned before any module initialization runs.
            Instance = this;
            Logger.LogInfo("Initializing ULTRAKILL V1 Survivor for Risk of Rain 2...");

            // The same BepInEx Config object is passed to ModConfig here and to V1AssetSetup
            // below.
            ModConfig.Init(Config);
            Tokens.RegisterTokens();

            // Register custom damage types
            ModDamageTypes.Init();

            // Add architectural content dependencies BEFORE registering network prefabs
            V1Explosions.Init();
            V1SlamLaunch.Init();
            V1Network.Init();
            V1TerminalNetwork.Init();
            V1TerminalSpawner.Init();
            V1Loadout.Init();

            try
            {
                // An exception here is logged and latched instead of aborting Awake, so ModAssets
                // and everything after it still initialize.
                V1AssetSetup.Init(Config, Logger);
            }
            catch (System.Exception ex)
            {
                _setupBroken = true;
                Logger.LogError("Asset setup unavailable: " + ex);
            }

            ModAssets.Init();
            ModSounds.Init();
            RailgunAssets.Init();

            ModItems.Init();

            V1TerminalCatalog.Init();

            Prefabs.Init();
            Skills.Init();

            BloodHealHooks.Init();
            V1HardDamage.Init();
            V1NearCameraFade.Init();
            V1CameraShake.Init();
            CoinChargebackHooks.Init();
            BossDropHooks.Init();
            ItemCompatHooks.Init();
            FirstPersonCameraHooks.Init();
            RailgunHooks.Init();
            V1Ragdoll.Init();
            StatRecalculationHooks.Init();
            V1MovementController.InitHooks();

            Logger.LogInfo("ULTRAKILL V1 Survivor successfully initialized! MANKIND IS DEAD. BLOOD IS FUEL. HELL IS FULL.");
        }

        private void Update()
        {
            // Runs before the broken check, so sound updates continue after asset setup has
            // failed.
            ModSounds.Update();
            if (_setupBroken) return;
            // The first exception from any of the three per-frame callbacks stops all of them for
            // the rest of the session.
            try { V1AssetSetup.Update(); }
            catch (System.Exception ex)
            {
                _setupBroken = true;
                Logger.LogError(ex);
            }
        }

        private void LateUpdate()
        {
            if (_setupBroken) return;
            try { FolderPicker.UpdateCursor(); }
            catch (System.Exception ex)
            {
                _setupBroken = true;
                Logger.LogError(ex);
            }
        }

        private void OnGUI()
        {
            if (_setupBroken) return;
            try { V1AssetSetup.OnGUI(); }
            catch (System.Exception ex)
            {
                _setupBroken = true;
                Logger.LogError(ex);
            }
        }

        private void OnDestroy()
        {
            // Audio mixer shutdown does not depend on _setupBroken.
            V1AudioMixer.Shutdown();
        }
    }
}
