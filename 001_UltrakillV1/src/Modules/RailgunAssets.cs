/*
 * Loads the Railgunner's addressable assets and builds its own objects from them: a shrunk local
 * muzzle flash, a registered tracer, an inactive gun template stripped down to one renderer, and a
 * pickup model scaled from that template. Init must run before any field is read, and its steps
 * run in a fixed order. An exception partway through is logged and leaves every later field unset.
 * Ready reports whether the gun template was built. EnsureSoundBank loads the sound bank taken
 * from the body prefab at most once.
 */
using UltrakillV1.Components;
using R2Audio = RoR2.Audio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using RoR2.Skills;

namespace UltrakillV1.Modules
{
    public static class RailgunAssets
    {
        /// <summary>
        /// Load adds this prefix to every asset name. ApplyDefaultSkin uses it for the skin asset
        /// as well.
        /// </summary>
        private const string Root = "RoR2/DLC1/Railgunner/";
        /// <summary>
        /// The renderer is matched by exact name in the display prefab, in the cloned model and in
        /// the skin entries. Other renderers are ignored.
        /// </summary>
        public const string GunRendererName = "mdlRailgunProto";
        public const string GunRootName = "GunRoot";
        public const string FireSound = "Play_railgunner_m2_fire";
        public const string HeadshotSound = "Play_railgunner_m2_headshot";
        public const string ScopeInSound = "Play_railgunner_m2_scope_in";
        public const string ScopeOutSound = "Play_railgunner_m2_scope_out";
        public const string ReloadAttemptSound = "Play_bandit_M1_pump";
        public const string ReloadFailSound = "Play_railgunner_m2_reload_basic";
        public const string ReloadEndSound = "Play_railgunner_m2_reload_fail";
        public const string BoostSound = "Play_railgunner_m2_reload_pass";
        public static GameObject Tracer;
        public static GameObject ImpactEffect;
        public static GameObject MuzzleFlash;
        public static GameObject LocalMuzzleFlash;
        /// <summary>
        /// Applied as the root scale of the local flash. CreateLocalFlash switches its particle
        /// systems to Hierarchy scaling so they shrink too.
        /// </summary>
        public const float LocalMuzzleFlashScale = 0.3f;
        public static GameObject ScopeOverlay;
        public static GameObject ScopeCrosshair;
        public static GameObject DotCrosshair;      // RoR2/Base/UI - the non-sniper crosshair
        public static GameObject BlankCrosshair;
        public static GameObject ReloadUI;
        public static GameObject BoostUI;
        public static R2Audio.LoopSoundDef ScopeLoop;
        public static RoR2.NetworkSoundEventDef HeadshotEvent;
        public static Sprite PrimaryIcon;
        public static Sprite ScopeIcon;
        public static GameObject GunTemplate;
        public static Mesh GunMesh;
        public static Material GunMaterial;
        public static GameObject PickupModel;
        /// <summary>
        /// PickupLength is the length the pickup should have. GunLength is the mesh length in
        /// unscaled gun-root units. CreatePickup divides one by the other.
        /// </summary>
        public const float PickupLength = 1.3f;
        public const float GunLength = 1.224f;
        private static AK.Wwise.Bank _bank;
        /// <summary>
        /// Set before the load is tried, so a failing load is never attempted again.
        /// </summary>
        private static bool _bankLoaded;
        /// <summary>
        /// Uses Unity's object truth test, so this is false while GunTemplate is null or destroyed.
        /// </summary>
        public static bool Ready => (bool)GunTemplate;

        /// <summary>
        /// The rotation maps x to x, y to z and z to -y, and CreateGun applies its inverse to the
        /// gun root. Muzzle (0,-0.7,-0.03) then lands at (0,-0.03,0.7), so the barrel points along
        /// the Align object's forward axis.
        /// </summary>
        public static readonly Quaternion GunBasis = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        /// <summary>
        /// A point in gun-root units before scaling. CreateGun places it at the Align origin.
        /// </summary>
        public static readonly Vector3 Anchor = new Vector3(0, 0.1f, 0.17f);
        public static readonly Vector3 Muzzle = new Vector3(0, -0.7f, -0.03f);
        /// <summary>
        /// CreatePickup uses this with Anchor to centre the mesh on the pickup's origin.
        /// </summary>
        public static readonly Vector3 MeshCenter = new Vector3(- 0.011f, - 0.095f, - 0.045f);

        public static void Init()
        {
            // Loads run one after another. A throw skips the rest, so any field after the failing
            // step stays null.
            try
            {
                ImpactEffect = Load<GameObject>("ImpactRailgun.prefab");
                MuzzleFlash = Load<GameObject>("MuzzleflashRailgun.prefab");
                LocalMuzzleFlash = CreateLocalFlash(MuzzleFlash);
                ScopeOverlay = Load<GameObject>("RailgunnerScopeHeavyOverlay.prefab");
                ScopeCrosshair = Load<GameObject>("RailgunnerScopeCrosshairHeavy.prefab");
                BlankCrosshair = Load<GameObject>("BlankCrosshair.prefab");
                ReloadUI = Load<GameObject>("RailgunnerReloadUI.prefab");
                BoostUI = Load<GameObject>("RailgunnerSnipeBoostUI.prefab");
                ScopeLoop = Load<R2Audio.LoopSoundDef>("lsdRailgunnerScope.asset");
                HeadshotEvent = Load<RoR2.NetworkSoundEventDef>("nseSniperHeadshotConfirm.asset");
                // Loaded without Load because it lies outside Root, so a missing crosshair gives
                // no warning here.
                DotCrosshair = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SimpleDotCrosshair.prefab").WaitForCompletion();
                var fire = Load<SkillDef>("RailgunnerBodyFireSnipeHeavy.asset");
                var scope = Load<SkillDef>("RailgunnerBodyScopeHeavy.asset");
                // The icons stay null when a skill definition is missing.
                PrimaryIcon = fire ? fire.icon : null;
                ScopeIcon = scope ? scope.icon : null;
                var railgunner = Load<GameObject>("RailgunnerBody.prefab");
                var railgunBank = railgunner ? railgunner.GetComponent<AkBank>() : null;
                // _bank is null when the body or its AkBank is missing, and EnsureSoundBank then
                // does nothing.
                _bank = railgunBank ? railgunBank.data : null;
                // CreateTracer and CreateGun both return early when given a missing prefab.
                CreateTracer(Load<GameObject>("TracerRailgun.prefab"));
                CreateGun(Load<GameObject>("RailgunnerDisplay.prefab"));
            }
            catch (System.Exception e) { Debug.LogError("[UltrakillV1] Railgun: Railgunner's assets could not be loaded: " + e); }
        }
        private static T Load<T>(string name) where T : Object
        {
            // Blocks until the load completes. A missing result is logged and returned as is, so
            // callers must null-check.
            var asset = Addressables.LoadAssetAsync<T>(Root + name).WaitForCompletion();
            if (!asset) Debug.LogWarning("[UltrakillV1] Railgun: missing " + Root + name);
            return asset;
        }

        public static void EnsureSoundBank()
        {
            if (_bankLoaded || _bank == null) return;
            _bankLoaded = true;
            try { _bank.Load(false, false); }
            catch (System.Exception e) { Debug.LogWarning("[UltrakillV1] Railgun: sound bank not loaded: " + e.Message); }
        }

        private static GameObject CreateLocalFlash(GameObject original)
        {
            if (!original) return null;
            // Works on a clone, so the shared Railgunner prefab is left unchanged.
            var flash = R2API.PrefabAPI.InstantiateClone(original, "V1RailgunMuzzleLocal", false);
            // Strips the effect-system components, including the timed self-destroy, so the copy
            // is a plain object whose lifetime the spawner manages.
            foreach (var comp in flash.GetComponents<Component>())
                if (comp is RoR2.EffectComponent || comp is RoR2.EffectManagerHelper || comp is RoR2.VFXAttributes || comp is RoR2.DestroyOnTimer) Object.DestroyImmediate(comp);
            flash.transform.localScale = Vector3.one * LocalMuzzleFlashScale;
            // Without Hierarchy scaling the 0.3 root scale would not shrink the particles.
            foreach (var ps in flash.GetComponentsInChildren<ParticleSystem>(true)) { var main = ps.main; main.scalingMode = ParticleSystemScalingMode.Hierarchy; }
            return flash;
        }

        private static void CreateTracer(GameObject original)
        {
            if (!original) return;
            Tracer = R2API.PrefabAPI.InstantiateClone(original, "V1RailgunTracer", false);
            Tracer.AddComponent<V1TracerMuzzleSnap>();
            var vfxAttrs = Tracer.GetComponent<RoR2.VFXAttributes>();
            if (!vfxAttrs) vfxAttrs = Tracer.AddComponent<RoR2.VFXAttributes>();
            // The VFXAttributes component is added if absent so that pooling can be turned off,
            // and the EffectManagerHelper is removed.
            vfxAttrs.DoNotPool = true;
            var effectHelper = Tracer.GetComponent<RoR2.EffectManagerHelper>();
            if (effectHelper) UnityEngine.Object.DestroyImmediate(effectHelper);
            // Registers the tracer with the content system as an effect.
            R2API.ContentAddition.AddEffect(Tracer);
        }

        private static void CreateGun(GameObject display)
        {
            // The loop keeps the last match, so source is the parent of the last renderer with the
            // gun's name.
            Transform source = null;
            if (display)
                foreach (var smr in display.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    if (smr.name == GunRendererName) source = smr.transform.parent;
            if (!source) { Debug.LogWarning("[UltrakillV1] Railgun: Railgunner's model not found"); return; }
            var gun = new GameObject("V1RailgunGun");
            // The template persists across scene loads and stays inactive. Copies made from it
            // must be activated, as CreatePickup does.
            Object.DontDestroyOnLoad(gun);
            gun.SetActive(false);
            var model = Object.Instantiate(source.gameObject, gun.transform, false);
            model.name = "Model";
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            SkinnedMeshRenderer renderer = null;
            foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (smr.name == GunRendererName) renderer = smr;
            // FindDeep searches inactive children and the root itself, and returns the first
            // match.
            var gunRoot = FindDeep(model.transform, GunRootName);
            if (!renderer || !gunRoot)
            {
                Debug.LogWarning("[UltrakillV1] Railgun: the gun's renderer or bones are missing");
                Object.Destroy(gun);
                return;
            }
            Strip(model, renderer);
            ApplyDefaultSkin(renderer);
            // Bounds are recomputed each frame, so the moved bones can't get the mesh culled.
            renderer.updateWhenOffscreen = true;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // Captured before reparenting, because SetParent with worldPositionStays false drops
            // inherited scale. It is restored as localScale under the unscaled Align.
            var scale = gunRoot.lossyScale;
            var align = new GameObject("Align").transform;
            align.SetParent(gun.transform, false);
            gunRoot.SetParent(align, false);
            gunRoot.localScale = scale;
            var inverse = Quaternion.Inverse(GunBasis);
            gunRoot.localRotation = inverse;
            // Puts Anchor at the Align origin. With unit scale, the inverse rotation maps Anchor
            // (0,0.1,0.17) to (0,0.17,-0.1), so the gun root sits at (0,-0.17,0.1).
            gunRoot.localPosition = -(inverse * Vector3.Scale(scale, Anchor));
            var shootPoint = new GameObject("ShootPoint").transform;
            shootPoint.SetParent(gunRoot, false);
            shootPoint.localPosition = Muzzle;
            // This local rotation equals GunBasis and cancels the gun root's inverse rotation.
            // ShootPoint's forward therefore matches Align's forward.
            shootPoint.localRotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
            // Assigned only after every check passes, so Ready is true only for a complete gun.
            GunTemplate = gun;
            Debug.Log("[UltrakillV1] Railgun: gun loaded (mesh " + (GunMesh ? GunMesh.name : "missing") + ", material " + (GunMaterial ? GunMaterial.name : "missing") + ")");
            PickupModel = CreatePickup(gun, scale);
        }

        private static void Strip(GameObject model, Renderer keep)
        {
            // A renderer with a ParticleSystem on its GameObject can't be removed on its own, so
            // the whole GameObject is destroyed.
            foreach (var rend in model.GetComponentsInChildren<Renderer>(true))
            {
                if (!rend || rend == keep) continue;
                Object target = rend;
                if (rend.gameObject.GetComponent<ParticleSystem>()) target = rend.gameObject;
                Object.DestroyImmediate(target);
            }
            // A component another one requires can't be removed until that one is gone, so up to
            // four passes retry and errors are swallowed. Transforms are kept so the renderer's
            // bones survive.
            for (int pass = 0; pass < 4; pass++)
            {
                foreach (var comp in model.GetComponentsInChildren<Component>(true))
                {
                    if (!comp || comp is Transform || comp == keep) continue;
                    try { Object.DestroyImmediate(comp); }
                    catch { }
                }
            }
        }

        private static void ApplyDefaultSkin(SkinnedMeshRenderer renderer)
        {
            AsyncOperationHandle<RoR2.SkinDefParams> handle = Addressables.LoadAssetAsync<RoR2.SkinDefParams>(Root + "skinRailGunnerDefault_params.asset");
            var skin = handle.WaitForCompletion();
            if (!skin) { Debug.LogWarning("[UltrakillV1] Railgun: default skin not found"); return; }
            // Uses the direct mesh reference when present, else loads the mesh from its address.
            foreach (var replacement in skin.meshReplacements)
            {
                if (!replacement.renderer || replacement.renderer.name != GunRendererName) continue;
                var mesh = replacement.mesh;
                if (!mesh && replacement.meshAddress != null && replacement.meshAddress.RuntimeKeyIsValid())
                    mesh = RoR2.ContentManagement.AssetAsyncReferenceManager<Mesh>.LoadAsset(replacement.meshAddress, RoR2.ContentManagement.AsyncReferenceHandleUnloadType.AtWill).WaitForCompletion();
                if (mesh) renderer.sharedMesh = mesh;
            }
            // Materials are resolved the same way as meshes, from the direct reference or else the
            // address.
            foreach (var info in skin.rendererInfos)
            {
                if (!info.renderer || info.renderer.name != GunRendererName) continue;
                var material = info.defaultMaterial;
                if (!material && info.defaultMaterialAddress != null && info.defaultMaterialAddress.RuntimeKeyIsValid())
                    material = RoR2.ContentManagement.AssetAsyncReferenceManager<Material>.LoadAsset(info.defaultMaterialAddress, RoR2.ContentManagement.AsyncReferenceHandleUnloadType.AtWill).WaitForCompletion();
                if (material) renderer.sharedMaterial = material;
            }
            if (!renderer.sharedMesh) Debug.LogWarning("[UltrakillV1] Railgun: the gun mesh could not be loaded");
            // When the skin is missing, these still hold the cloned prefab's own mesh and
            // material.
            GunMesh = renderer.sharedMesh;
            GunMaterial = renderer.sharedMaterial;
        }

        private static GameObject CreatePickup(GameObject gun, Vector3 gunScale)
        {
            var pickup = R2API.PrefabAPI.InstantiateClone(gun, "V1RailgunPickupModel", false);
            var align = pickup.transform.Find("Align");
            // With gunScale.y 1, factor is 1.3/1.224 ≈ 1.062. With 0.5 it is ≈ 2.124. Abs keeps a
            // mirrored scale from flipping the model.
            float factor = PickupLength / (GunLength * Mathf.Abs(gunScale.y));
            align.localScale = Vector3.one * factor;
            // The offset is the mesh centre relative to the anchor, in Align space. Moving Align
            // by -offset·factor puts the scaled centre at the pickup's origin.
            var offset = Quaternion.Inverse(GunBasis) * Vector3.Scale(gunScale, MeshCenter - Anchor);
            align.localPosition = -offset * factor;
            // The clone inherits the template's inactive state, so it is activated here.
            pickup.SetActive(true);
            return pickup;
        }

        /// <summary>
        /// Returns null for a missing root or when no transform, inactive ones included, has the
        /// name.
        /// </summary>
        public static Transform FindDeep(Transform root, string name)
        {
            if (!root) return null;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }
    }
}
