/*
 * Loads and builds every visual asset the V1 character uses at startup. Init runs a fixed sequence
 * of steps: it opens the ULTRAKILL asset bundle, builds the plating and wing materials, and loads
 * models and world effects. It then builds the tracers, the coin, the slam shockwave and the Core
 * Eject projectile, storing each result in a public static field. Bundle prefabs pass through
 * LoadBundlePrefab, which swaps their shaders in place for RoR2's HGStandard or for the shader a
 * "Stubbed" name points to. Effects get the EffectComponent, VFXAttributes and DestroyOnTimer
 * pieces RoR2 needs and are registered through ContentAddition, with recolored vanilla assets or
 * procedural objects used when the bundle lacks them. Later steps read fields set by earlier ones,
 * so the step order matters, and a failed step leaves its fields null without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using RoR2.Projectile;
using UltrakillV1.Components;
using UltrakillV1.Modules.AssetSetup;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

// Asset pipeline. Visual assets come from the ULTRAKILL asset bundle that the
// Asset Setup window converts from the game files (see V1AssetSetup). When the
// bundle isn't there, the gameplay-critical visuals (tracers, coin, shockwave)
// fall back to procedural Unity primitives so the mod still runs.
namespace UltrakillV1.Modules
{
    /// <summary>
    /// All state is static and filled once by Init, so readers must handle null in any field whose
    /// asset did not load.
    /// </summary>
    public static class ModAssets
    {
        /// <summary>
        /// Stays null when the bundle file is absent or fails to open. LoadAsset checks it, so
        /// every bundle lookup then returns null instead of throwing.
        /// </summary>
        public static AssetBundle MainAssetBundle;
        public const string BundleName = "ultrakillv1.bundle";

        // Character models, world effects and viewmodel loaded from the bundle.
        public static GameObject BodyModelPrefab;
        /// <summary>
        /// Holds the same object as BodyModelPrefab when the bundle has no separate display model.
        /// </summary>
        public static GameObject DisplayModelPrefab;
        public static GameObject ViewmodelPrefab;
        public static Texture2D PortraitIcon;
        public static GameObject CoinPrefab;
        public static GameObject PiercerTracer;
        public static GameObject PiercerChargedTracer;
        public static GameObject CoinRicochetTracer;
        public static GameObject NailTracer;
        public static GameObject RailcannonTracer;
        public static GameObject RailcannonRicochetTracer;
        public static GameObject RailcannonHitEffect;
        public static GameObject ZapImpactEffect;
        public static GameObject ElectricArcTracer;
        public static GameObject SlamShockwaveEffect;
        public static GameObject CoreEjectProjectile;

        // Scale applied to ULTRAKILL world effects to fit the RoR2 world.
        public const float WorldFxScale = 0.52f;

        // Particle-recipe templates from the ULTRAKILL VFX bundle.
        public static GameObject UkDodgeEffect;
        public static GameObject UkDustEffect;
        public static GameObject UkShockwaveEffect;
        public static GameObject UkExplosionEffect;
        public static GameObject UkExplosionSuperEffect;
        public static GameObject UkShotgunPelletTemplate;
        public static GameObject UkBulletSparkEffect;
        public static GameObject UkNailTemplate;
        public static GameObject UkMagnetTemplate;
        public static GameObject UkNailHeatedTemplate;
        public static GameObject UkNailgunMuzzle2Template;
        public static GameObject UkSawTemplate;
        public static GameObject UkSawOverheatTemplate;
        public static GameObject UkSawHeatedTemplate;
        public static GameObject UkSawMuzzleTemplate;
        public static GameObject UkSawMuzzle2Template;
        public static GameObject UkSawBounceEffect;
        public static GameObject UkSawBreakEffect;
        public static GameObject UkSlideTemplate;
        public static GameObject UkFallTemplate;
        public static GameObject UkCoinFlashTemplate;
        public static GameObject UkShotgunMuzzleTemplate;
        public static GameObject UkNailgunMuzzleTemplate;
        public static GameObject UkRocketTemplate;
        public static GameObject UkCannonballTemplate;
        public static GameObject UkRocketMuzzleTemplate;
        public static GameObject UkCannonballBreakEffect;

        // Stock ULTRAKILL beam templates used by the beam effects.
        private static GameObject _ukRevolverBeam;
        private static GameObject _ukRevolverBeamSuper;
        private static GameObject _ukRailcannonBeam;
        private static GameObject _ukRicochetBeam;

        /// <summary>
        /// Uses the implicit UnityEngine.Object-to-bool conversion, so it is true only once the
        /// revolver beam template has loaded. The other three beam templates are not checked.
        /// </summary>
        public static bool HasUltrakillBeams => _ukRevolverBeam;

        // Effect colors.
        public static readonly Color PiercerColor = new Color(0.25f, 0.9f, 1f);
        public static readonly Color PiercerChargedColor = new Color(1f, 0.15f, 0.1f);
        public static readonly Color RicochetColor = new Color(1f, 0.85f, 0.25f);
        public static readonly Color NailColor = new Color(0.75f, 0.85f, 1f);
        public static readonly Color CoreEjectColor = new Color(1f, 0.55f, 0.1f);
        public static readonly Color SlamColor = new Color(1f, 0.8f, 0.2f);

        /// <summary>
        /// Asset names looked up in the bundle through LoadAsset. A name with no matching asset
        /// yields null, which the callers take as the signal to use their fallback.
        /// </summary>
        public static class Names
        {
            public const string BodyModel = "mdlV1";
            public const string DisplayModel = "mdlV1Display";
            public const string Viewmodel = "V1Viewmodel";
            public const string CoinModel = "mdlV1Coin";
            public const string CoreEjectGhost = "V1CoreEjectGhost";
            public const string PiercerTracer = "V1PiercerTracer";
            public const string PiercerChargedTracer = "V1PiercerChargedTracer";
            public const string CoinRicochetTracer = "V1CoinRicochetTracer";
            public const string NailTracer = "V1NailTracer";
            public const string SlamShockwave = "V1SlamShockwave";
            public const string Portrait = "texV1Icon";
            public const string Terminal = "mdlV1Terminal";

            // Stock ULTRAKILL world effects imported by the setup window.
            public const string UkRevolverBeam = "ukfx_RevolverBeam";
            public const string UkRevolverBeamSuper = "ukfx_RevolverBeamSuper";
            public const string UkRicochetBeam = "ukfx_RicochetBeam";
            public const string UkCoinFlash = "ukfx_CoinFlash";
            public const string UkDodge = "ukfx_Dodge";
            public const string UkSlide = "ukfx_Slide";
            public const string UkFall = "ukfx_Fall";
            public const string UkDustBig = "ukfx_DustBig";
            public const string UkShockwave = "ukfx_Shockwave";
            public const string UkShotgunMuzzle = "ukfx_ShotgunMuzzle";
            public const string UkNailgunMuzzle = "ukfx_NailgunMuzzle";
            public const string UkExplosion = "ukfx_Explosion";
            public const string UkExplosionSuper = "ukfx_ExplosionSuper";
            public const string UkShotgunPellet = "ukfx_ShotgunPellet";
            public const string UkBulletSpark = "ukfx_BulletSpark";
            public const string UkNail = "ukfx_Nail";
            public const string UkMagnet = "ukfx_Magnet";
            public const string UkNailHeated = "ukfx_NailHeated";
            public const string UkNailgunMuzzle2 = "ukfx_NailgunMuzzle2";
            public const string UkRailcannonBeam = "ukfx_RailcannonBeam";
            public const string UkSaw = "ukfx_Saw";
            public const string UkSawOverheat = "ukfx_SawOverheat";
            public const string UkSawHeated = "ukfx_SawHeated";
            public const string UkSawMuzzle = "ukfx_SawMuzzle";
            public const string UkSawMuzzle2 = "ukfx_SawMuzzle2";
            public const string UkSawBounce = "ukfx_SawBounce";
            public const string UkSawBreak = "ukfx_SawBreak";
            public const string UkRailcannonHit = "ukfx_RailcannonHit";
            public const string UkZapImpact = "ukfx_ZapImpact";
            public const string UkRocket = "ukfx_Rocket";
            public const string UkCannonball = "ukfx_Cannonball";
            public const string UkRocketMuzzle = "ukfx_RocketMuzzle";
            public const string UkCannonballBreak = "ukfx_CannonballBreak";
        }

        /// <summary>
        /// Order matters here. LoadAssetBundle must come first because every later step loads
        /// through MainAssetBundle. CreateMaterials precedes CreateCoinPrefab, whose fallback
        /// cylinder uses V1WingsMaterial, and LoadUltrakillEffects precedes CreateTracers, which
        /// hands the beam templates to CreateBeamEffect.
        /// </summary>
        public static void Init()
        {
            RunStep("LoadAssetBundle", LoadAssetBundle);
            RunStep("CreateMaterials", CreateMaterials);
            RunStep("LoadCharacterVisuals", LoadCharacterVisuals);
            RunStep("LoadUltrakillEffects", LoadUltrakillEffects);
            RunStep("CreateTracers", CreateTracers);
            RunStep("CreateCoinPrefab", CreateCoinPrefab);
            RunStep("CreateSlamShockwave", CreateSlamShockwave);
            RunStep("CreateCoreEjectProjectile", CreateCoreEjectProjectile);
        }

        // Each step is isolated so one failed import (say, a changed mesh
        // format) can't stop the rest of the mod's assets from loading.
        private static void RunStep(string name, Action step)
        {
            // A thrown exception is logged with the step name and swallowed. Any fields the step
            // had not yet assigned keep their previous values, which is null on the first run.
            try { step(); }
            catch (Exception e) { Debug.LogError("[UltrakillV1] Asset step " + name + " failed: " + e); }
        }

        private static void LoadAssetBundle()
        {
            // BundlePath comes from the setup window. An empty path and a file that does not exist
            // both mean setup has not run, and the mod continues with procedural fallbacks.
            string path = V1AssetSetup.BundlePath;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                // LoadFromFile is synchronous and returns null for a file it cannot open, which
                // the next line reports as a warning.
                MainAssetBundle = AssetBundle.LoadFromFile(path);
                if (MainAssetBundle) Debug.Log("[UltrakillV1] Loaded AssetBundle from " + path);
                else Debug.LogWarning("[UltrakillV1] Could not load " + path + ". Using procedural fallbacks.");
            }
            else
            {
                Debug.LogWarning("[UltrakillV1] ULTRAKILL assets not set up yet. Using procedural fallbacks (run the setup from the title screen).");
            }
        }

        /// <summary>
        /// Lazy cache for TerminalPrefab. The flag below is set before the load attempt, so a
        /// missing or failing terminal model is tried once and null is returned on every later
        /// read.
        /// </summary>
        private static GameObject _terminalPrefab;
        private static bool _terminalLoaded;

        /// <summary>The weapon terminal model from the ULTRAKILL bundle, if it was imported.</summary>
        public static GameObject TerminalPrefab
        {
            get
            {
                // If this is read before Init has loaded the bundle, LoadAsset returns null and
                // that null is cached for good, so it should be read only after Init.
                if (!_terminalLoaded)
                {
                    _terminalLoaded = true;
                    try { _terminalPrefab = LoadBundlePrefab(Names.Terminal); }
                    catch (Exception e) { Debug.LogWarning("[UltrakillV1] Weapon terminal model unavailable: " + e.Message); }
                }
                return _terminalPrefab;
            }
        }

        /// <summary>
        /// Generic bundle lookup with no material conversion; LoadBundlePrefab is the entry point
        /// for GameObjects that render.
        /// </summary>
        public static T LoadAsset<T>(string name) where T : UnityEngine.Object
        {
            if (!MainAssetBundle) return null;
            return MainAssetBundle.LoadAsset<T>(name);
        }

        /// <summary>Bundle prefabs carry standard materials; swap them for HGStandard copies.</summary>
        public static GameObject LoadBundlePrefab(string name)
        {
            GameObject prefab = LoadAsset<GameObject>(name);
            // Conversion edits the bundle asset's own materials, so every later Instantiate of
            // this prefab already carries the converted shaders.
            if (prefab) ConvertMaterials(prefab);
            return prefab;
        }

        private static Shader _hgStandard;
        /// <summary>
        /// Resolved on first use and cached. A failed load leaves the field null, so the next read
        /// tries again.
        /// </summary>
        private static Shader HGStandard
        {
            get
            {
                if (!_hgStandard)
                    _hgStandard = LoadShader("RoR2/Base/Shaders/HGStandard.shader");
                return _hgStandard;
            }
        }

        private static Shader LoadShader(string address)
        {
            try
            {
                // WaitForCompletion blocks until the Addressables load finishes, turning the async
                // handle into a synchronous load. A load that throws is logged and yields null.
                AsyncOperationHandle<Shader> handle = Addressables.LoadAssetAsync<Shader>(address);
                return handle.WaitForCompletion();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UltrakillV1] Could not load shader " + address + ": " + e.Message);
                return null;
            }
        }

        public static void ConvertMaterials(GameObject root)
        {
            // The true argument includes inactive children, so hidden parts of a prefab are
            // converted too. Because sharedMaterials returns a copy of the array, the array is
            // edited and then assigned back.
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++) materials[i] = ConvertMaterial(materials[i]);
                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Each processed material maps to itself. Conversion edits the material in place, so the
        /// entry only marks it as done, and a material shared by several prefabs is converted once.
        /// </summary>
        private static readonly Dictionary<Material, Material> ConvertedMaterials = new Dictionary<Material, Material>();

        private static Material ConvertMaterial(Material material)
        {
            // Null materials and materials without a shader are passed through unchanged and are
            // not cached.
            if (!material || !material.shader) return material;
            if (ConvertedMaterials.TryGetValue(material, out Material converted)) return converted;
            string shaderName = material.shader.name;
            // Stubbed shader names mirror the RoR2 shader paths.
            if (shaderName.StartsWith("Stubbed"))
            {
                // The shader address is the name minus the "Stubbed" prefix plus ".shader", so a
                // shader named "StubbedFoo/Bar" is loaded from "Foo/Bar.shader". If that load
                // fails, the stub shader stays on the material.
                Shader shader = LoadShader(shaderName.Substring("Stubbed".Length) + ".shader");
                if (shader) material.shader = shader;
            }
            else if (shaderName == "Standard" && HGStandard)
            {
                // Unconverted Unity Standard materials map onto HGStandard's
                // equivalent properties.
                Texture mainTex = material.GetTexture("_MainTex");
                // Every source value is read before the shader swap, because assigning HGStandard
                // changes which properties the material exposes. The normal and emission maps are
                // read only when the Standard material has those properties, and the emission
                // color only when its _EMISSION keyword is on, otherwise black.
                Texture bump = material.HasProperty("_BumpMap") ? material.GetTexture("_BumpMap") : null;
                Texture emission = material.HasProperty("_EmissionMap") ? material.GetTexture("_EmissionMap") : null;
                Color emissionColor = material.IsKeywordEnabled("_EMISSION") ? material.GetColor("_EmissionColor") : Color.black;
                Color tint = material.color;
                material.shader = HGStandard;
                material.SetTexture("_MainTex", mainTex);
                material.SetColor("_Color", tint);
                // HGStandard takes the normal map as _NormalTex with a separate strength, set here
                // to 1.
                if (bump)
                {
                    material.SetTexture("_NormalTex", bump);
                    material.SetFloat("_NormalStrength", 1f);
                }
                // Emission is carried over when there is an emission map or any non-black emission
                // color. With neither, HGStandard's emission properties keep their defaults.
                if (emission || emissionColor.maxColorComponent > 0f)
                {
                    material.SetTexture("_EmTex", emission);
                    material.SetColor("_EmColor", emissionColor);
                    material.SetFloat("_EmPower", 1f);
                }
            }
            // Cached whether or not the shader changed, including Stubbed loads that failed, so
            // those are not retried.
            ConvertedMaterials[material] = material;
            return material;
        }

        // V1's recolored plating and wings.
        public static Material V1BluePlatingMaterial;
        /// <summary>
        /// Both are built by CreateMaterials, and the wings material also colors the fallback coin
        /// cylinder.
        /// </summary>
        public static Material V1WingsMaterial;

        private static void CreateMaterials()
        {
            // If HGStandard is unavailable, the shader of a primitive cube's default material is
            // used instead, so the two materials still render.
            Shader shader = HGStandard;
            if (!shader)
            {
                GameObject temp = GameObject.CreatePrimitive(PrimitiveType.Cube);
                shader = temp.GetComponent<Renderer>().sharedMaterial.shader;
                // Object.Destroy is deferred to the end of the frame, and the shader reference
                // taken above stays usable after the cube is gone.
                UnityEngine.Object.Destroy(temp);
            }

            Material plating = new Material(shader) { name = "matV1Plating" };
            plating.color = new Color(0.12f, 0.45f, 0.88f); // ULTRAKILL V1 blue
            V1BluePlatingMaterial = plating;

            Material wings = new Material(shader) { name = "matV1Wings" };
            wings.color = new Color(1f, 0.85f, 0.1f); // Marksman yellow
            V1WingsMaterial = wings;

            // Emission is set only when the chosen shader has an _EmColor property, so these
            // HGStandard property names are skipped on any other shader.
            if (V1WingsMaterial.HasProperty("_EmColor"))
            {
                V1WingsMaterial.SetColor("_EmColor", new Color(1f, 0.75f, 0.1f));
                V1WingsMaterial.SetFloat("_EmPower", 2f);
            }
        }

        private static void LoadCharacterVisuals()
        {
            // Each load returns null when the bundle is missing. The display model falls back to
            // the body model, so it is null only when the body model is also absent.
            BodyModelPrefab = LoadBundlePrefab(Names.BodyModel);
            DisplayModelPrefab = LoadBundlePrefab(Names.DisplayModel);
            if (!DisplayModelPrefab) DisplayModelPrefab = BodyModelPrefab;
            ViewmodelPrefab = LoadBundlePrefab(Names.Viewmodel);
            PortraitIcon = LoadAsset<Texture2D>(Names.Portrait);
        }

        /// <summary>
        /// Handles the ULTRAKILL effects in three ways. Beams, projectiles and trail templates get
        /// only PrepareWorld scaling and are spawned by other code. Muzzle templates are kept raw
        /// at their authored scale, and one-shot impacts go through RegisterWorldEffect or
        /// RegisterExplosionEffect to become registered RoR2 effects. PrepareWorld and both
        /// register helpers return null for a missing asset.
        /// </summary>
        private static void LoadUltrakillEffects()
        {
            // World-space beams.
            _ukRevolverBeam = PrepareWorld(LoadBundlePrefab(Names.UkRevolverBeam));
            _ukRevolverBeamSuper = PrepareWorld(LoadBundlePrefab(Names.UkRevolverBeamSuper));
            _ukRicochetBeam = PrepareWorld(LoadBundlePrefab(Names.UkRicochetBeam));
            _ukRailcannonBeam = PrepareWorld(LoadBundlePrefab(Names.UkRailcannonBeam));
            // A fade duration of 0 adds no V1UkFxDriver, so the effect's lifetime comes only from
            // its particles, with a 0.2 second floor.
            RailcannonHitEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkRailcannonHit), 0f);
            ZapImpactEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkZapImpact), 0f);
            UkSlideTemplate = PrepareWorld(LoadBundlePrefab(Names.UkSlide));
            UkFallTemplate = PrepareWorld(LoadBundlePrefab(Names.UkFall));
            UkCoinFlashTemplate = PrepareWorld(LoadBundlePrefab(Names.UkCoinFlash));
            UkShotgunMuzzleTemplate = LoadBundlePrefab(Names.UkShotgunMuzzle);
            UkNailgunMuzzleTemplate = LoadBundlePrefab(Names.UkNailgunMuzzle);
            UkDodgeEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkDodge), 0f);
            // The dust effect gets a 0.6 second driver fade, which also makes 0.6 seconds its
            // minimum lifetime.
            UkDustEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkDustBig), 0.6f);
            // The sound cue is handed to the explosion's driver as its SoundClip.
            UkExplosionEffect = RegisterExplosionEffect(LoadBundlePrefab(Names.UkExplosion), ModSounds.Explosion);
            UkExplosionSuperEffect = RegisterExplosionEffect(LoadBundlePrefab(Names.UkExplosionSuper), ModSounds.ExplosionSuper);
            UkBulletSparkEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkBulletSpark), 0f);
            UkNailTemplate = PrepareWorld(LoadBundlePrefab(Names.UkNail));
            UkMagnetTemplate = PrepareWorld(LoadBundlePrefab(Names.UkMagnet));
            UkNailHeatedTemplate = PrepareWorld(LoadBundlePrefab(Names.UkNailHeated));
            // Must run after both nail templates are loaded. The plain nail template's mesh
            // renderers are switched to the heated nail's material, and nothing changes if either
            // template is missing.
            ShareNailMaterial(UkNailHeatedTemplate, UkNailTemplate);
            UkNailgunMuzzle2Template = LoadBundlePrefab(Names.UkNailgunMuzzle2);
            UkSawTemplate = PrepareWorld(LoadBundlePrefab(Names.UkSaw));
            UkSawOverheatTemplate = PrepareWorld(LoadBundlePrefab(Names.UkSawOverheat));
            UkSawHeatedTemplate = PrepareWorld(LoadBundlePrefab(Names.UkSawHeated));
            UkSawMuzzleTemplate = LoadBundlePrefab(Names.UkSawMuzzle);
            UkSawMuzzle2Template = LoadBundlePrefab(Names.UkSawMuzzle2);
            UkSawBounceEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkSawBounce), 0f);
            UkSawBreakEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkSawBreak), 0f);
            UkShotgunPelletTemplate = PrepareWorld(LoadBundlePrefab(Names.UkShotgunPellet));
            UkRocketTemplate = PrepareWorld(LoadBundlePrefab(Names.UkRocket));
            // The rocket and cannonball templates get their projectile look set up after world
            // scaling has been applied.
            V1ProjectileLook.SetUpRocket(UkRocketTemplate, ModAssets.PiercerColor);
            UkCannonballTemplate = PrepareWorld(LoadBundlePrefab(Names.UkCannonball));
            V1ProjectileLook.SetUpCannonball(UkCannonballTemplate);
            UkRocketMuzzleTemplate = LoadBundlePrefab(Names.UkRocketMuzzle);
            // The cannonball breakup is a world effect that also plays its sound.
            UkCannonballBreakEffect = RegisterWorldEffect(LoadBundlePrefab(Names.UkCannonballBreak), 0f);
            // RegisterWorldEffect has already added the effect components and registered the
            // prefab. The driver added here carries the break sound and a duration of at least 0.2
            // seconds.
            if (UkCannonballBreakEffect)
            {
                V1UkFxDriver breakDriver = UkCannonballBreakEffect.AddComponent<V1UkFxDriver>();
                breakDriver.Duration = Mathf.Max(0.2f, V1UkFxDriver.ParticleLifetime(UkCannonballBreakEffect));
                breakDriver.SoundClip = ModSounds.CannonballBreak.Clip;
            }

            // Ground shockwave ring expanding from the feet.
            GameObject shockwave = PrepareWorld(LoadBundlePrefab(Names.UkShockwave));
            // The shockwave is registered here directly rather than through RegisterWorldEffect,
            // because its driver needs the ring's measured radius and horizontal-only growth.
            if (shockwave)
            {
                // Reference radius from the ring mesh's horizontal extent.
                float refRadius = 1f;
                // Only the first MeshFilter found is measured. With none, the reference radius
                // stays 1.
                MeshFilter ringMesh = shockwave.GetComponentInChildren<MeshFilter>(true);
                if (ringMesh && ringMesh.sharedMesh)
                {
                    // Mesh bounds are local, so they are multiplied by the ring transform's world
                    // scale. A mesh 4 units wide in X and Z at scale 1 gives a radius of 2, and
                    // the 0.01 floor keeps the radius positive.
                    Vector3 ringSize = Vector3.Scale(ringMesh.sharedMesh.bounds.size, ringMesh.transform.lossyScale);
                    refRadius = Mathf.Max(0.01f, Mathf.Max(ringSize.x, ringSize.z) * 0.5f);
                }
                V1UkFxDriver drv = shockwave.AddComponent<V1UkFxDriver>();
                drv.Duration = 0.5f;
                drv.StartScale = 0.1f;
                drv.ReferenceRadius = refRadius;
                drv.BillboardSprites = false;
                drv.HorizontalOnly = true;
                drv.MeshOpacity = 0.5f;
                // The timer outlives the 0.5 second driver by 0.05 seconds, so the object is
                // destroyed just after the ring finishes.
                EnsureEffectComponents(shockwave, drv.Duration + 0.05f);
                shockwave.GetComponent<EffectComponent>().applyScale = false;
                ContentAddition.AddEffect(shockwave);
                UkShockwaveEffect = shockwave;
            }
        }

        /// <summary>Spawns an unregistered ULTRAKILL template (no EffectData); it despawns itself.</summary>
        public static GameObject SpawnLocalEffect(GameObject template, Vector3 position, Quaternion rotation, Transform parent, float duration)
        {
            // A missing template returns null, so callers can pass the optional Uk* template
            // fields straight in.
            if (!template) return null;
            GameObject fx = UnityEngine.Object.Instantiate(template, position, rotation);
            // SetParent with true keeps the world position and rotation given above, so the effect
            // appears where it was spawned and then follows the parent.
            if (parent) fx.transform.SetParent(parent, true);
            V1UkFxDriver driver = fx.AddComponent<V1UkFxDriver>();
            driver.Duration = duration;
            // The object lives for whichever is longer, the driver duration or the reported
            // particle lifetime, plus 0.1 seconds. For example, a duration of 0.3 with 1.0 seconds
            // of particles destroys it after 1.1 seconds.
            UnityEngine.Object.Destroy(fx, Mathf.Max(duration, V1UkFxDriver.ParticleLifetime(fx)) + 0.1f);
            return fx;
        }

        /// <summary>
        /// Registers an explosion whose V1UkFxDriver is sized from its meshes and given the sound
        /// cue's clip. A null cue leaves the driver without a clip.
        /// </summary>
        private static GameObject RegisterExplosionEffect(GameObject explosion, ModSounds.Cue sound)
        {
            if (!explosion) return null;
            PrepareWorld(explosion);
            // Largest world radius of the explosion meshes.
            float refRadius = 0.5f;
            // Takes the largest half-extent over all meshes in world scale, never below 0.5. A 3 x
            // 1 x 1 mesh at scale 1 gives 1.5, while a 0.4-unit mesh leaves 0.5.
            foreach (MeshFilter mf in explosion.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mf.sharedMesh) continue;
                Vector3 s = Vector3.Scale(mf.sharedMesh.bounds.size, mf.transform.lossyScale);
                refRadius = Mathf.Max(refRadius, Mathf.Max(new[] { s.x, s.y, s.z }) * 0.5f);
            }
            V1UkFxDriver drv = explosion.AddComponent<V1UkFxDriver>();
            drv.Duration = 0.6f;
            drv.StartScale = 0.3f;
            drv.ReferenceRadius = refRadius;
            drv.BillboardSprites = true;
            drv.SoundClip = sound != null ? sound.Clip : null;
            // The timer covers the longer of the 0.6 second driver and the particle lifetime, plus
            // 0.1 seconds.
            EnsureEffectComponents(explosion, Mathf.Max(drv.Duration, V1UkFxDriver.ParticleLifetime(explosion)) + 0.1f);
            explosion.GetComponent<EffectComponent>().applyScale = false;
            ContentAddition.AddEffect(explosion);
            return explosion;
        }

        private static void ShareNailMaterial(GameObject source, GameObject target)
        {
            if (!source || !target) return;
            MeshRenderer sourceRenderer = source.GetComponentInChildren<MeshRenderer>(true);
            if (!sourceRenderer || !sourceRenderer.sharedMaterial) return;
            // Every mesh renderer in the target, inactive ones included, gets the first material
            // found on the source.
            foreach (MeshRenderer r in target.GetComponentsInChildren<MeshRenderer>(true))
                r.sharedMaterial = sourceRenderer.sharedMaterial;
        }

        /// <summary>
        /// Scales an ULTRAKILL world effect down to RoR2 world size at runtime.
        /// </summary>
        private static GameObject PrepareWorld(GameObject effect)
        {
            // Null input is returned as null, so this can wrap LoadBundlePrefab directly.
            if (effect) V1UkFxDriver.PrepareWorldScale(effect, WorldFxScale);
            return effect;
        }

        /// <summary>Registers an ULTRAKILL template as a fire-and-forget RoR2 effect.</summary>
        private static GameObject RegisterWorldEffect(GameObject effect, float fadeDuration)
        {
            if (!effect) return null;
            PrepareWorld(effect);
            // Lifetime is the longest of the fade, the reported particle lifetime and 0.2 seconds,
            // and the timer adds 0.1. A 0.6 fade with 1.2 seconds of particles gives a 1.3 second
            // timer.
            float lifetime = Mathf.Max(new[] { fadeDuration, V1UkFxDriver.ParticleLifetime(effect), 0.2f });
            if (fadeDuration > 0f)
                effect.AddComponent<V1UkFxDriver>().Duration = fadeDuration; // mesh/billboard timer fade
            EnsureEffectComponents(effect, lifetime + 0.1f);
            effect.GetComponent<EffectComponent>().applyScale = false;      // ULTRAKILL scales are authored
            ContentAddition.AddEffect(effect);
            return effect;
        }

        /// <summary>
        /// Coin diameter in world units. The root sphere collider's radius of 0.25 is half of it.
        /// </summary>
        public const float CoinVisualDiameter = 0.5f;

        /// <summary>
        /// The V1 Shotgun's marksman coin: the bundled coin model (or a yellow
        /// cylinder) with a glow trail.
        /// </summary>
        private static void CreateCoinPrefab()
        {
            // The root is built inactive, so components added to it do not receive Awake or
            // OnEnable while it is assembled. Only the clone made at the end is activated.
            GameObject root = new GameObject("V1MarksmanCoinTemplate");
            root.SetActive(false);
            // The root, which carries the physics collider, sits on RoR2's debris layer, while the
            // visual children are moved to layer 0 below.
            root.layer = LayerIndex.debris.intVal;
            SphereCollider collider = root.AddComponent<SphereCollider>();
            collider.radius = 0.25f;
            Rigidbody body = root.AddComponent<Rigidbody>();
            body.mass = 0.5f;
            body.drag = 0f;
            body.useGravity = false;
            // Gravity is off, so any fall must come from other code. Continuous dynamic collision
            // detection keeps a fast coin from passing through thin colliders.
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            GameObject model = LoadBundlePrefab(Names.CoinModel);
            GameObject visual;
            if (model)
            {
                // Fit the bundled coin to the coin diameter and scale its trails with it.
                visual = UnityEngine.Object.Instantiate(model, root.transform, false);
                // The model is instantiated under the root with its local pose kept, then shrunk
                // to the coin diameter. Its trails scale by the same factor, so a model whose
                // largest extent is 2 units gets a 0.25 fit and quarter-width trails.
                float fit = FitToDiameter(visual, CoinVisualDiameter);
                foreach (TrailRenderer trail in visual.GetComponentsInChildren<TrailRenderer>(true))
                    trail.widthMultiplier *= fit;
            }
            else
            {
                // Fallback: a thin yellow cylinder.
                visual = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                visual.transform.SetParent(root.transform, false);
                // Unity's cylinder primitive is 1 unit wide and 2 units tall, so this scale gives
                // a coin 0.5 units across and 0.08 units thick.
                visual.transform.localScale = new Vector3(CoinVisualDiameter, 0.04f, CoinVisualDiameter);
                visual.GetComponent<Renderer>().material = V1WingsMaterial;
            }
            visual.name = "Visual";
            // Layer 0 is Unity's Default layer, so only the root stays on the debris layer.
            foreach (Transform t in visual.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 0;
            // Removes every collider under the visual, including the CapsuleCollider that
            // CreatePrimitive adds, so the root's sphere is the only collider. DestroyImmediate
            // removes them before the template is cloned, which a deferred Destroy would not.
            foreach (Collider c in visual.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(c);

            // Add a glow trail only when the model has none of its own.
            TrailRenderer trailRenderer = visual.GetComponentInChildren<TrailRenderer>(true) ? null : root.AddComponent<TrailRenderer>();
            if (trailRenderer)
            {
                trailRenderer.sharedMaterial = V1Vfx.GlowMaterial(RicochetColor);
                trailRenderer.time = 0.15f;
                trailRenderer.startWidth = 0.12f;
                trailRenderer.endWidth = 0f;
                trailRenderer.minVertexDistance = 0.05f;
                trailRenderer.startColor = RicochetColor;
                trailRenderer.endColor = new Color(RicochetColor.r, RicochetColor.g, RicochetColor.b, 0f);
                trailRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            root.AddComponent<CoinController>();

            // InstantiateClone with false makes an unnetworked prefab copy. The clone is activated
            // here, and the working root is destroyed at once.
            CoinPrefab = PrefabAPI.InstantiateClone(root, "V1MarksmanCoin", false);
            CoinPrefab.SetActive(true);
            UnityEngine.Object.DestroyImmediate(root);
        }

        /// <summary>
        /// Scales the model uniformly so its largest mesh extent matches the
        /// diameter; returns the scale that was applied.
        /// </summary>
        private static float FitToDiameter(GameObject model, float diameter)
        {
            // Inactive meshes count too. Each extent is measured in world scale at the model's
            // current transform.
            float largest = 0f;
            foreach (MeshFilter mf in model.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!mf.sharedMesh) continue;
                Vector3 s = Vector3.Scale(mf.sharedMesh.bounds.size, mf.transform.lossyScale);
                largest = Mathf.Max(largest, s.x, s.y, s.z);
            }
            // With no meshes, or an extent at or below 0.0001, the scale is 1 and the model is
            // left unchanged.
            float scale = largest > 0.0001f ? diameter / largest : 1f;
            // Multiplies the existing local scale, so any authored scale is kept in proportion.
            model.transform.localScale *= scale;
            return scale;
        }

        /// <summary>
        /// Must run after LoadUltrakillEffects, whose beam templates are passed in. Without the
        /// bundle those templates are null and the beams are built without them.
        /// </summary>
        private static void CreateTracers()
        {
            // The vanilla Bandit rifle tracer supplies the base line material for V1Vfx line
            // effects. Only the first LineRenderer's material is taken.
            GameObject vanillaTracer = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerBandit2Rifle");
            LineRenderer lineSource = vanillaTracer ? vanillaTracer.GetComponentInChildren<LineRenderer>(true) : null;
            V1Vfx.LineBaseMaterial = lineSource ? lineSource.sharedMaterial : null;
            if (!V1Vfx.LineBaseMaterial)
                Debug.LogWarning("[UltrakillV1] Vanilla tracer material not found; line VFX will be untextured.");

            // LoadBundleEffect returns a plain C# null on a miss, which is what lets ?? fall
            // through to the built beam.
            PiercerTracer = LoadBundleEffect(Names.PiercerTracer)
                ?? CreateBeamEffect("V1PiercerBeam", PiercerColor, 0.18f, 0.2f, false, 0.5f, _ukRevolverBeam);
            PiercerChargedTracer = LoadBundleEffect(Names.PiercerChargedTracer)
                ?? CreateBeamEffect("V1PiercerChargedBeam", PiercerChargedColor, 0.45f, 0.35f, true, 1.2f, _ukRevolverBeamSuper);
            CoinRicochetTracer = LoadBundleEffect(Names.CoinRicochetTracer)
                ?? CreateBeamEffect("V1CoinRicochetBeam", RicochetColor, 0.22f, 0.25f, false, 0.7f, _ukRicochetBeam, false);
            // The railcannon beams have no bundle override and are always built. Both share the
            // railcannon template and the electric color, and differ only in SnapToLocalMuzzle.
            RailcannonTracer = CreateBeamEffect("V1RailcannonBeam", V1Electricity.ElectricColor, 0.9f, 0.7f, true, 2f, _ukRailcannonBeam);
            // Ricochets off a coin start at the coin, not the gun.
            RailcannonRicochetTracer = CreateBeamEffect("V1RailcannonCoinBeam", V1Electricity.ElectricColor, 0.9f, 0.7f, true, 2f,
                _ukRailcannonBeam, false);
            // Has no ULTRAKILL template, so the arc is drawn from the beam settings alone, with
            // lightning on and SnapToLocalMuzzle off.
            ElectricArcTracer = CreateBeamEffect("V1ElectricArc", V1Electricity.ElectricColor, 0.15f, 0.3f, true, 0.5f, null, false);
            // A width multiplier of 1 keeps the vanilla nail tracer's width when the fallback is
            // used.
            NailTracer = LoadEffectOrTint(Names.NailTracer, "Prefabs/Effects/Tracers/TracerToolbotNails", "V1NailTracer", NailColor, 1f);
        }

        /// <summary>A fully authored effect prefab from the bundle, registered as an effect.</summary>
        private static GameObject LoadBundleEffect(string bundleName)
        {
            GameObject prefab = LoadBundlePrefab(bundleName);
            if (!prefab) return null;
            // Authored effects get a flat 2 second timer, unless they already carry a
            // DestroyOnTimer or a Tracer.
            EnsureEffectComponents(prefab, 2f);
            ContentAddition.AddEffect(prefab);
            return prefab;
        }

        /// <summary>
        /// Builds a beam effect prefab driven by V1BeamEffect, optionally using
        /// an ULTRAKILL beam template and lightning.
        /// </summary>
        private static GameObject CreateBeamEffect(string name, Color color, float width, float duration, bool lightning, float impactFlash, GameObject ultrakillTemplate = null, bool fromGun = true)
        {
            // The template is built inactive so V1BeamEffect does not run on it. The clone becomes
            // the registered prefab, and the template is destroyed immediately.
            GameObject template = new GameObject(name + "Template");
            template.SetActive(false);
            V1BeamEffect beam = template.AddComponent<V1BeamEffect>();
            beam.Color = color;
            beam.Width = width;
            beam.Duration = duration;
            beam.Lightning = lightning;
            beam.ImpactFlashSize = impactFlash;
            beam.Template = ultrakillTemplate;
            beam.SnapToLocalMuzzle = fromGun;

            GameObject clone = PrefabAPI.InstantiateClone(template, name, false);
            clone.SetActive(true);
            UnityEngine.Object.DestroyImmediate(template);

            // The timer runs 0.1 seconds past the beam duration, so the piercer's 0.2 seconds
            // gives a 0.3 second timer.
            EnsureEffectComponents(clone, duration + 0.1f);
            clone.GetComponent<EffectComponent>().applyScale = false; // scale is driven per-instance
            ContentAddition.AddEffect(clone);
            return clone;
        }

        /// <summary>
        /// Makes a new material and a new 128x1 gradient texture on every call, so callers should
        /// keep the result rather than call it repeatedly.
        /// </summary>
        public static Material TintLineMaterial(Material source, Color color)
        {
            return TintMaterial(source, color, CreateRemapGradient(color));
        }

        private static GameObject LoadEffectOrTint(string bundleName, string vanillaPath, string cloneName, Color color, float widthMultiplier)
        {
            // Prefer dedicated VFX from the ULTRAKILL asset bundle.
            GameObject fromBundle = LoadBundlePrefab(bundleName);
            // A bundle hit is registered as it is, with no recoloring. The color and width
            // arguments apply only to the vanilla fallback.
            if (fromBundle)
            {
                EnsureEffectComponents(fromBundle, 2f);
                ContentAddition.AddEffect(fromBundle);
                return fromBundle;
            }

            // Fallback: a recolored clone of the vanilla effect.
            GameObject original = LegacyResourcesAPI.Load<GameObject>(vanillaPath);
            // A missing vanilla prefab leaves the returned field null.
            if (!original)
            {
                Debug.LogWarning("[UltrakillV1] Vanilla effect " + vanillaPath + " not found; " + cloneName + " disabled.");
                return null;
            }

            GameObject clone = PrefabAPI.InstantiateClone(original, cloneName, false);
            // One remap texture is shared by every material tinted in this clone.
            Texture2D remap = CreateRemapGradient(color);
            foreach (LineRenderer line in clone.GetComponentsInChildren<LineRenderer>(true))
            {
                line.startColor = color;
                line.endColor = color;
                // widthMultiplier scales the line's whole width curve.
                line.widthMultiplier *= widthMultiplier;
                line.sharedMaterial = TintMaterial(line.sharedMaterial, color, remap);
            }
            foreach (ParticleSystem ps in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                // MainModule is a struct wrapper over the particle system, and setting startColor
                // on this copy still writes through to the system.
                ParticleSystem.MainModule main = ps.main;
                main.startColor = color;
                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                // Each material becomes a tinted copy, so the vanilla prefab's materials are left
                // untouched.
                if (psr) psr.sharedMaterial = TintMaterial(psr.sharedMaterial, color, remap);
            }

            EnsureEffectComponents(clone, 2f);
            ContentAddition.AddEffect(clone);
            return clone;
        }

        /// <summary>Clones a material, overriding the common color and remap-gradient properties.</summary>
        private static Material TintMaterial(Material source, Color color, Texture2D remap)
        {
            if (!source) return source;
            // Copies the material first, so the source shared by the vanilla asset keeps its
            // colors. Each property is set only when the shader has it.
            Material tinted = new Material(source);
            if (tinted.HasProperty("_TintColor")) tinted.SetColor("_TintColor", color);
            if (tinted.HasProperty("_Color")) tinted.SetColor("_Color", color);
            if (tinted.HasProperty("_RemapTex")) tinted.SetTexture("_RemapTex", remap);
            return tinted;
        }

        /// <summary>Transparent-to-color ramp, then color to white.</summary>
        private static Texture2D CreateRemapGradient(Color color)
        {
            // RGBA32 without mipmaps, clamped so samples at either end do not wrap around to the
            // other side.
            Texture2D tex = new Texture2D(128, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            for (int i = 0; i < 128; i++)
            {
                // Pixels up to t = 0.7 fade from the color at zero alpha to the full color, then
                // blend toward white. Pixel 0 is fully transparent, pixel 44 (t about 0.35) is the
                // color at about half alpha, and pixel 127 is white.
                float t = i / 127f;
                Color c = t < 0.7f ? Color.Lerp(new Color(color.r, color.g, color.b, 0f), color, t / 0.7f)
                                   : Color.Lerp(color, Color.white, (t - 0.7f) / 0.3f);
                tex.SetPixel(i, 0, c);
            }
            // Apply uploads the SetPixel changes to the GPU; until it runs, the texture keeps its
            // initial contents.
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Adds only what is missing, so authored prefabs keep their own effect components and
        /// settings.
        /// </summary>
        private static void EnsureEffectComponents(GameObject effect, float lifetime)
        {
            if (!effect.GetComponent<EffectComponent>()) effect.AddComponent<EffectComponent>();
            VFXAttributes attributes = effect.GetComponent<VFXAttributes>();
            if (!attributes)
            {
                attributes = effect.AddComponent<VFXAttributes>();
                // Always priority is set only on a newly added VFXAttributes; an existing one
                // keeps its priority.
                attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            }
            // Pooling is turned off on every effect, including ones with authored attributes.
            attributes.DoNotPool = true;
            // Prefabs with a Tracer or an existing DestroyOnTimer get no new timer, and the
            // lifetime argument is then ignored.
            if (!effect.GetComponent<DestroyOnTimer>() && !effect.GetComponent<Tracer>())
            {
                DestroyOnTimer timer = effect.AddComponent<DestroyOnTimer>();
                timer.duration = lifetime;
            }
        }

        // ------------------------------------------------------------------
        // Slam shockwave
        // ------------------------------------------------------------------

        private static void CreateSlamShockwave()
        {
            // A bundle prefab is used as authored; otherwise a procedural ring is built.
            GameObject fromBundle = LoadBundlePrefab(Names.SlamShockwave);
            if (fromBundle)
            {
                SlamShockwaveEffect = fromBundle;
            }
            else
            {
                // Template containing a glowing ring that expands via the VFX driver.
                GameObject template = new GameObject("V1SlamShockwaveTemplate");
                GameObject ringObject = new GameObject("Ring");
                ringObject.transform.SetParent(template.transform, false);
                // The ring sits 0.15 units above the origin and is turned 90 degrees about X. With
                // TransformZ alignment the line faces along its local Z, so it lies flat on the
                // ground.
                ringObject.transform.localPosition = Vector3.up * 0.15f;
                ringObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);

                LineRenderer ring = ringObject.AddComponent<LineRenderer>();
                // Local-space points let the ring move and scale with its transform, and loop
                // joins the last point back to the first.
                ring.useWorldSpace = false;
                ring.loop = true;
                ring.alignment = LineAlignment.TransformZ;
                ring.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                ring.receiveShadows = false;
                ring.sharedMaterial = V1Vfx.GlowMaterial(SlamColor);

                // V1ShockwaveRing on the template receives the slam color.
                template.AddComponent<V1ShockwaveRing>().Color = SlamColor;

                SlamShockwaveEffect = PrefabAPI.InstantiateClone(template, "V1SlamShockwave", false);
                UnityEngine.Object.Destroy(template);
            }

            // Both branches share the 0.8 second timer, unless the bundle prefab brings its own
            // DestroyOnTimer.
            EnsureEffectComponents(SlamShockwaveEffect, 0.8f);
            SlamShockwaveEffect.GetComponent<EffectComponent>().applyScale = false; // scale stays at the authored values
            ContentAddition.AddEffect(SlamShockwaveEffect);
        }

        // ------------------------------------------------------------------
        // Core Eject projectile
        // ------------------------------------------------------------------

        /// <summary>
        /// The ejected core, cloned from the commando grenade projectile: the
        /// bundled core ghost (or a recolored vanilla ghost), no explosion,
        /// reworked physics and the core script.
        /// </summary>
        private static void CreateCoreEjectProjectile()
        {
            // Clones the Commando grenade projectile, and the third argument true registers the
            // clone for networking.
            CoreEjectProjectile = PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"),
                "V1CoreEjectProjectile", true);

            ProjectileController controller = CoreEjectProjectile.GetComponent<ProjectileController>();
            GameObject ghost = LoadBundlePrefab(Names.CoreEjectGhost);
            // A bundle ghost gets the ghost controller and V1CoreGhost only if it lacks them, so
            // authored copies are not doubled.
            if (ghost)
            {
                if (!ghost.GetComponent<ProjectileGhostController>())
                    ghost.AddComponent<ProjectileGhostController>();
                if (!ghost.GetComponent<V1CoreGhost>()) ghost.AddComponent<V1CoreGhost>();
                controller.ghostPrefab = ghost;
            }
            else
            {
                // Fallback: the grenade's own ghost, taken from ghostPrefab or loaded from its
                // address, is copied and recolored.
                GameObject vanillaGhost = LoadVanillaGhost(controller);
                if (vanillaGhost != null)
                {
                    GameObject recolored = PrefabAPI.InstantiateClone(vanillaGhost, Names.CoreEjectGhost, false);
                    foreach (Renderer r in recolored.GetComponentsInChildren<Renderer>(true))
                    {
                        Material[] mats = r.sharedMaterials;
                        for (int i = 0; i < mats.Length; i++)
                        {
                            if (!mats[i]) continue;
                            // Each material is copied before tinting, so the vanilla grenade ghost
                            // keeps its colors. Null slots are left as they are.
                            mats[i] = new Material(mats[i]);
                            if (mats[i].HasProperty("_Color")) mats[i].SetColor("_Color", CoreEjectColor);
                            if (mats[i].HasProperty("_TintColor")) mats[i].SetColor("_TintColor", CoreEjectColor);
                            if (mats[i].HasProperty("_EmColor"))
                            {
                                mats[i].SetColor("_EmColor", CoreEjectColor);
                                // Emission power 3 is applied only to materials that have an
                                // _EmColor property.
                                mats[i].SetFloat("_EmPower", 3f);
                            }
                        }
                        r.sharedMaterials = mats;
                    }
                    controller.ghostPrefab = recolored;
                }
            }

            // Clear the addressable ghost reference so the assigned ghost prefab is used.
            controller.ghostPrefabAddress = new AssetReferenceT<GameObject>(string.Empty);

            // The core has no explosion.
            foreach (ProjectileExplosion explosion in CoreEjectProjectile.GetComponents<ProjectileExplosion>())
                UnityEngine.Object.DestroyImmediate(explosion);

            // V1CoreEject is added after the explosion components are gone, then the physics is
            // rebuilt. The projectile is registered only at the end, once fully configured.
            CoreEjectProjectile.AddComponent<V1CoreEject>();
            SetUpCorePhysics(CoreEjectProjectile);

            ContentAddition.AddProjectile(CoreEjectProjectile);
        }

        /// <summary>
        /// Reconfigures the cloned grenade projectile: a fresh capsule collider
        /// and a light, gravity-free continuous rigidbody.
        /// </summary>
        private static void SetUpCorePhysics(GameObject projectile)
        {
            // Remove the grenade's colliders, anti-gravity float and start
            // torque so the core flies straight into whatever it hits.
            foreach (Collider c in projectile.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(c);
            // Inactive children are included here, as with the colliders above.
            foreach (var c in projectile.GetComponentsInChildren<RoR2.AntiGravityForce>(true))
                UnityEngine.Object.DestroyImmediate(c);
            foreach (var c in projectile.GetComponentsInChildren<RoR2.ApplyTorqueOnStart>(true))
                UnityEngine.Object.DestroyImmediate(c);

            // The capsule is 0.39 units long along the local Z axis and 0.208 units wide.
            CapsuleCollider collider = projectile.AddComponent<CapsuleCollider>();
            collider.direction = 2; // Z-axis capsule
            collider.radius = 0.104f;
            collider.height = 0.39f;

            // A missing Rigidbody or ProjectileSimple leaves the matching settings unapplied.
            Rigidbody body = projectile.GetComponent<Rigidbody>();
            if (body)
            {
                // With gravity off and zero drag, nothing in this setup slows or bends the core's
                // path apart from collisions.
                body.mass = 1f;
                body.drag = 0f;
                body.angularDrag = 0.05f;
                body.useGravity = false;
                body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.lifetime = 30f;          // despawn if it never hits anything (e.g. skies)
                simple.lifetimeExpiredEffect = null;
                // Velocity stays at whatever was set at launch, with no per-frame updates, no
                // velocity curve and no oscillation.
                simple.updateAfterFiring = false;
                simple.enableVelocityOverLifetime = false;
                simple.oscillate = false;
            }
        }

        /// <summary>
        /// Returns the grenade's direct ghost reference first. Otherwise it loads the ghost
        /// synchronously from its addressable key, and returns null if there is no valid key or the
        /// load throws.
        /// </summary>
        private static GameObject LoadVanillaGhost(ProjectileController controller)
        {
            if (controller.ghostPrefab) return controller.ghostPrefab;
            if (controller.ghostPrefabAddress != null && controller.ghostPrefabAddress.RuntimeKeyIsValid())
            {
                try
                {
                    AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(controller.ghostPrefabAddress.RuntimeKey);
                    return handle.WaitForCompletion();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[UltrakillV1] Could not load the Core Eject ghost: " + e.Message);
                }
            }
            return null;
        }
    }
}
