// Stand-in for the game (RoR2): LegacyResourcesAPI loads the game's prefabs; bodies, displays and projectiles are built here as plain prefabs with the game's parts, anything else is absent (null).
using System.Collections.Generic;
using EntityStates;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        private static GameObject _holder;

        /// <summary>
        /// Each path is built once, on first request, and cached even when the result is null, so
        /// later calls return the same object. The game's loader instead loads the shipped asset
        /// stored under that path.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!Loaded.TryGetValue(path, out Object asset))
            {
                asset = Build(path);
                Loaded[path] = asset;
            }
            return asset as T;
        }

        private static GameObject Build(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("Prefabs/CharacterBodies/")) return BuildBody(name);
            if (path.StartsWith("Prefabs/CharacterDisplays/")) return BuildDisplay(name);
            if (path.StartsWith("Prefabs/Projectiles/")) return BuildProjectile(name);
            return null;
        }

        // Prefabs sit under an inactive holder, so they stay dormant as the game's loaded prefabs do.
        private static GameObject Prefab(string name)
        {
            if (!_holder)
            {
                _holder = new GameObject("LegacyResources");
                _holder.SetActive(false);
            }
            var prefab = new GameObject(name);
            prefab.transform.SetParent(_holder.transform, false);
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// Every body gets this same fixed set of parts and offsets whatever its name, unlike the
        /// game's authored prefabs. The name token comes from the name, so "CommandoBody" gives
        /// "COMMANDOBODY_NAME".
        /// </summary>
        private static GameObject BuildBody(string name)
        {
            GameObject prefab = Prefab(name);
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<TeamComponent>();
            CharacterBody body = prefab.AddComponent<CharacterBody>();
            body.baseNameToken = name.ToUpperInvariant() + "_NAME";
            body.aimOriginTransform = Child(prefab, "AimOrigin", new Vector3(0f, 0.6f, 0f)).transform;
            prefab.AddComponent<HealthComponent>();
            prefab.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            prefab.AddComponent<CharacterMotor>();
            prefab.AddComponent<CharacterDirection>();
            prefab.AddComponent<InputBankTest>();

            GameObject modelBase = Child(prefab, "ModelBase", new Vector3(0f, -0.9f, 0f));
            GameObject model = Child(modelBase, "mdl" + name.Replace("Body", ""), Vector3.zero);
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            HurtBox hurtBox = Child(model, "MainHurtbox", new Vector3(0f, 0.9f, 0f)).AddComponent<HurtBox>();
            hurtBox.gameObject.AddComponent<CapsuleCollider>();
            hurtBox.healthComponent = prefab.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.isBullseye = true;
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            ModelLocator modelLocator = prefab.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;

            CameraTargetParams cameraTargetParams = prefab.AddComponent<CameraTargetParams>();
            cameraTargetParams.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();

            EntityStateMachine bodyMachine = prefab.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = prefab.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            prefab.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };

            SkillLocator skillLocator = prefab.AddComponent<SkillLocator>();
            skillLocator.primary = Skill(prefab, "Primary");
            skillLocator.secondary = Skill(prefab, "Secondary");
            skillLocator.utility = Skill(prefab, "Utility");
            skillLocator.special = Skill(prefab, "Special");

            SetStateOnHurt setStateOnHurt = prefab.AddComponent<SetStateOnHurt>();
            setStateOnHurt.targetStateMachine = bodyMachine;
            setStateOnHurt.idleStateMachine = new[] { weaponMachine };
            return prefab;
        }

        private static GenericSkill Skill(GameObject prefab, string skillName)
        {
            GenericSkill skill = prefab.AddComponent<GenericSkill>();
            skill.skillName = skillName;
            return skill;
        }

        private static GameObject BuildDisplay(string name)
        {
            GameObject prefab = Prefab(name);
            Child(prefab, "mdl" + name.Replace("Display", ""), Vector3.zero).AddComponent<CharacterModel>();
            return prefab;
        }

        /// <summary>
        /// Every projectile gets the same parts whatever its name, both simple flight and an impact
        /// explosion, while the game's projectile prefabs each carry their own set.
        /// </summary>
        private static GameObject BuildProjectile(string name)
        {
            GameObject prefab = Prefab(name);
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<TeamFilter>();
            prefab.AddComponent<ProjectileController>();
            prefab.AddComponent<ProjectileDamage>();
            prefab.AddComponent<ProjectileSimple>();
            prefab.AddComponent<ProjectileImpactExplosion>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<SphereCollider>();
            return prefab;
        }
    }
}
