/*
 * Builds the survivor's prefabs by cloning RoR2's Commando body and display and swapping in the
 * bundle's models. Init runs in a fixed order: body, then display, then SurvivorDef, which points
 * at both prefabs and so comes last. ApplyBundleModel is shared by both prefabs. It hides the
 * cloned renderers, parents the bundle model under the CharacterModel, rebuilds the renderer list
 * and gives it a single default skin. The body additionally gets custom stats, a first-person
 * camera, the mod's components, extra networked state machines and registration with the content
 * system.
 */
using R2API;
using RoR2;
using System.Linq;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.Modules
{
    /// <summary>
    /// Creates the model-swapped CharacterBody prefab, its display prefab, and
    /// the SurvivorDef, and scales the model by <see cref="HeightScale"/>.
    /// </summary>
    public static class Prefabs
    {
        public static GameObject V1CharacterBodyPrefab;
        public static GameObject V1DisplayModelPrefab;
        public static SurvivorDef V1SurvivorDef;

        // Model scale applied to the body and display prefabs.
        public const float HeightScale = 1.3f;

        // Eye height above the body centre, used for the aim origin / camera pivot.
        public const float EyeHeightAboveCentre = 0.8449999f;

        // Wider first-person field of view.
        public const float FieldOfView = 90f;
        /// <summary>
        /// Keeps the first skin created, which is the body's because the body prefab is built
        /// before the display.
        /// </summary>
        private static SkinDef _defaultSkin;

        public static void Init()
        {
            CreateV1BodyPrefab();
            CreateV1DisplayPrefab();
            CreateV1SurvivorDef();
        }

        private static void CreateV1BodyPrefab()
        {
            // The clone is named so it can be registered as new content. The default network
            // registration is left on, since the body exists in multiplayer.
            V1CharacterBodyPrefab = PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"),
                "UltrakillV1Body");

            CharacterBody body = V1CharacterBodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "ULTRAKILL_V1_NAME";
            body.subtitleNameToken = "ULTRAKILL_V1_SUBTITLE";
            // Health scales by level. With 100 base and 30 per level, level 5 gives 100 + 30 × 4 =
            // 220.
            body.baseMaxHealth = 100f;
            body.levelMaxHealth = 30f;
            // With both regen values at 0, the body gets no passive regeneration at any level.
            body.baseRegen = 0f;
            body.levelRegen = 0f;
            // Damage at level 5 is 14 + 2.8 × 4 = 25.2.
            body.baseDamage = 14f;
            body.levelDamage = 2.8f;
            body.baseArmor = 0f;
            body.baseMoveSpeed = 8.5f;
            body.baseJumpPower = 14.6016f;
            body.baseJumpCount = 1;
            body.useSprintCrosshair = false;
            body.baseAttackSpeed = 1f;
            // 1 means a 1% base critical chance.
            body.baseCrit = 1f;

            if ((bool)ModAssets.PortraitIcon)
                body.portraitIcon = ModAssets.PortraitIcon;

            // The model is swapped before scaling, so ScaleModel enlarges the new model along with
            // its base.
            ApplyBundleModel(V1CharacterBodyPrefab, ModAssets.BodyModelPrefab);
            ScaleModel(V1CharacterBodyPrefab);

            // Runs after the model swap. It only touches the aim origin and camera components,
            // which the swap leaves alone.
            SetupFirstPersonCamera(body);

            V1CharacterBodyPrefab.AddComponent<V1MovementController>();
            V1CharacterBodyPrefab.AddComponent<V1BloodAbsorption>();
            V1CharacterBodyPrefab.AddComponent<V1HardDamage>();
            V1CharacterBodyPrefab.AddComponent<V1WeaponManager>();
            V1CharacterBodyPrefab.AddComponent<V1HUD>();
            V1CharacterBodyPrefab.AddComponent<V1HudBars>();
            V1CharacterBodyPrefab.AddComponent<V1ViewmodelController>();
            V1CharacterBodyPrefab.AddComponent<V1Hitstop>();
            V1CharacterBodyPrefab.AddComponent<V1CoinCharges>();
            V1CharacterBodyPrefab.AddComponent<V1Nailgun>();
            V1CharacterBodyPrefab.AddComponent<V1Railcannon>();
            V1CharacterBodyPrefab.AddComponent<V1RocketLauncher>();
            V1CharacterBodyPrefab.AddComponent<V1Railgun>();

            // The machines that the dash, railcannon zoom, railgun scope and rocket launcher skills
            // run on; they idle between activations and are networked with the body's own.
            NetworkStateMachine networkStateMachine = V1CharacterBodyPrefab.GetComponent<NetworkStateMachine>();
            // Each machine starts and rests in Idle, so it does nothing until a skill sets a state
            // on it. Skills find a machine by its customName, so these strings must match what
            // they ask for.
            foreach (string machineName in new[] { "Slide", "RailcannonZoom", "RailgunScope", "RocketLauncher" })
            {
                EntityStateMachine machine = V1CharacterBodyPrefab.AddComponent<EntityStateMachine>();
                machine.customName = machineName;
                machine.initialStateType = machine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
                // Appending to NetworkStateMachine makes these machines sync like the body's
                // built-in ones. The array is rebuilt once per name.
                networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(machine).ToArray();
            }

            // Without this call the body would not be registered as content.
            ContentAddition.AddBody(V1CharacterBodyPrefab);
        }

        private static void SetupFirstPersonCamera(CharacterBody body)
        {
            // Puts the aim origin 0.845 units above the body centre; skipped when the clone has no
            // aim origin.
            if (body.aimOriginTransform)
                body.aimOriginTransform.localPosition = new Vector3(0f, EyeHeightAboveCentre, 0f);

            CharacterCameraParams camParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            camParams.name = "ccpV1FirstPerson";
            // Each value has alpha 1 so it applies at full weight. Pitch stops at ±89 degrees,
            // short of looking straight up or down. A zero camera position puts the camera on the
            // pivot itself, which makes the view first-person.
            camParams.data = new CharacterCameraParamsData
            {
                minPitch = new HG.BlendableTypes.BlendableFloat { value = -89f, alpha = 1f },
                maxPitch = new HG.BlendableTypes.BlendableFloat { value = 89f, alpha = 1f },
                wallCushion = new HG.BlendableTypes.BlendableFloat { value = 0.1f, alpha = 1f },
                pivotVerticalOffset = new HG.BlendableTypes.BlendableFloat { value = 0f, alpha = 1f },
                idealLocalCameraPos = new HG.BlendableTypes.BlendableVector3 { value = Vector3.zero, alpha = 1f },
                fov = new HG.BlendableTypes.BlendableFloat { value = FieldOfView, alpha = 1f },
                isFirstPerson = new HG.BlendableTypes.BlendableBool { value = true, alpha = 1f }
            };

            CameraTargetParams camTargetParams = V1CharacterBodyPrefab.GetComponent<CameraTargetParams>();
            camTargetParams.cameraParams = camParams;
            // Pivoting on the aim origin puts the camera at eye height.
            camTargetParams.cameraPivotTransform = body.aimOriginTransform;
            // Turns off the raycast between the camera and its pivot, so walls do not push the
            // view.
            camTargetParams.dontRaycastToPivot = true;
        }

        private static void ScaleModel(GameObject bodyPrefab)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();

            // Prefers the model base, then the parent of the model transform, else null. A body
            // with no ModelLocator gets null and is left unscaled.
            Transform modelBase = modelLocator
                ? modelLocator.modelBaseTransform
                    ? modelLocator.modelBaseTransform
                    : modelLocator.modelTransform
                        ? modelLocator.modelTransform.parent
                        : null
                : null;
            if (!modelBase) return;

            // Scaling the position too keeps the model's offset in proportion; for example, a base
            // 1 unit below the root ends up 1.3 below.
            modelBase.localPosition *= HeightScale;
            modelBase.localScale *= HeightScale;
        }

        /// <summary>
        /// Must run after baseRendererInfos has been rebuilt, because the skin copies that list.
        /// ApplyBundleModel calls it right after doing so.
        /// </summary>
        private static void SetDefaultSkin(CharacterModel characterModel)
        {
            ModelSkinController skinController = characterModel.GetComponent<ModelSkinController>();
            if (!skinController)
                skinController = characterModel.gameObject.AddComponent<ModelSkinController>();

            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = "skinV1DefaultParams";
            // Copying the rebuilt list makes the skin show the bundle model's renderers rather
            // than the hidden Commando ones.
            skinDefParams.rendererInfos = characterModel.baseRendererInfos;

            SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
            defaultSkin.name = "skinV1Default";
            defaultSkin.nameToken = "ULTRAKILL_V1_DEFAULT_SKIN_NAME";
            defaultSkin.icon = ModAssets.LoadAsset<Sprite>("texV1Icon");
            defaultSkin.rootObject = characterModel.gameObject;
            defaultSkin.skinDefParams = skinDefParams;
            defaultSkin.baseSkins = new SkinDef[] { };

            // Replaces any skins the cloned controller had, so the default skin is the only
            // choice.
            skinController.skins = new[] { defaultSkin };

            if (!_defaultSkin) _defaultSkin = defaultSkin;
        }

        private static void CreateV1DisplayPrefab()
        {
            // The false argument skips network registration, since the display prefab is only a
            // menu model.
            V1DisplayModelPrefab = PrefabAPI.InstantiateClone(
                LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterDisplays/CommandoDisplay"),
                "UltrakillV1Display", false);

            ApplyBundleModel(V1DisplayModelPrefab, ModAssets.DisplayModelPrefab);

            // Scales the whole display root, unlike the body, where only the model base is scaled.
            V1DisplayModelPrefab.transform.localScale *= HeightScale;
        }

        private static void ApplyBundleModel(GameObject root, GameObject v1Model)
        {
            // A missing bundle model or CharacterModel leaves the cloned Commando model unchanged
            // and visible.
            if (!v1Model) return;

            CharacterModel characterModel = root.GetComponentInChildren<CharacterModel>(true);
            if (!characterModel) return;

            // The old renderers are disabled rather than destroyed, so they stay in the hierarchy
            // but don't draw.
            foreach (CharacterModel.RendererInfo rendererInfo in characterModel.baseRendererInfos)
                if (rendererInfo.renderer) rendererInfo.renderer.enabled = false;

            // Passing false keeps the model's own local position, rotation and scale relative to
            // the CharacterModel.
            GameObject instance = Object.Instantiate(v1Model, characterModel.transform, false);
            instance.name = v1Model.name;

            // Every renderer of the instantiated model
            characterModel.baseRendererInfos = instance
                .GetComponentsInChildren<Renderer>(true)
                .Select(renderer => new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = renderer is ParticleSystemRenderer
                        || renderer is LineRenderer
                        || renderer is TrailRenderer
                })
                .ToArray();

            // The first skinned mesh found becomes the main one, or null when the model has none.
            characterModel.mainSkinnedMeshRenderer = instance.GetComponentInChildren<SkinnedMeshRenderer>(true);
            SetDefaultSkin(characterModel);

            // The sync component is added only when the model has an Animator to drive.
            if (instance.GetComponentInChildren<Animator>(true))
                instance.AddComponent<V1ModelAnimatorSync>();
        }

        private static void CreateV1SurvivorDef()
        {
            V1SurvivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            V1SurvivorDef.bodyPrefab = V1CharacterBodyPrefab;
            V1SurvivorDef.displayPrefab = V1DisplayModelPrefab;
            V1SurvivorDef.primaryColor = new Color(0.12f, 0.45f, 0.88f);
            V1SurvivorDef.displayNameToken = "ULTRAKILL_V1_NAME";
            V1SurvivorDef.descriptionToken = "ULTRAKILL_V1_DESCRIPTION";
            V1SurvivorDef.outroFlavorToken = "ULTRAKILL_V1_OUTRO_FLAVOR";
            V1SurvivorDef.mainEndingEscapeFailureFlavorToken = "ULTRAKILL_V1_OUTRO_FAILURE";
            // Sets where V1 appears in the character select list relative to other survivors.
            V1SurvivorDef.desiredSortPosition = 40;

            // Registers the survivor so it shows up as a selectable character.
            ContentAddition.AddSurvivorDef(V1SurvivorDef);
        }
    }
}
