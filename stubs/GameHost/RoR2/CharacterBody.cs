// Stand-in for the game (RoR2): CharacterBody keeps a body's base stats, buffs and parts; RecalculateStats derives its final stats (with R2API's stat hook).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum HullClassification { Human, Golem }

    public class CharacterBody : NetworkBehaviour
    {
        [Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1 }

        private static readonly List<CharacterBody> Instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(Instances);

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public BodyFlags bodyFlags;
        public HullClassification hullClassification;
        public Transform aimOriginTransform;
        public GameObject masterObject;
        public bool isChampion;
        public bool isPlayerControlled;
        public bool useSprintCrosshair = true;
        public float bestFitRadius = 1f;
        public float sprintingSpeedMultiplier = 1.45f;

        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseMaxShield, levelMaxShield;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f, levelJumpPower;
        public int baseJumpCount = 1;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit;
        public float baseArmor, levelArmor;

        /// <summary>
        /// Fixed at 1, so every level term in RecalculateStats adds nothing; the game's level
        /// follows the master's experience.
        /// </summary>
        public float level { get; } = 1f;
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }

        private bool _isSprinting;
        public bool isSprinting
        {
            get => _isSprinting;
            set { if (_isSprinting != value) { _isSprinting = value; RecalculateStats(); } }
        }
        public bool isBoss { get; }
        public bool isFlying => !characterMotor || characterMotor.isFlying;
        public GameObject currentVehicle => null;

        private readonly Dictionary<BuffIndex, int> _buffs = new Dictionary<BuffIndex, int>();

        public event Action onInventoryChanged;

        public CharacterMaster master => masterObject ? masterObject.GetComponent<CharacterMaster>() : null;
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Vector3.down * radius;
        public float radius => 0.5f;

        private void Awake() => RecalculateStats();
        private void OnEnable() => Instances.Add(this);
        private void OnDisable() => Instances.Remove(this);

        /// <summary>
        /// Items and buffs change no stat here, and of the hook's arguments only baseMoveSpeedAdd
        /// is used, where the game applies items, buffs and every coefficient the hook gives.
        /// </summary>
        public void RecalculateStats()
        {
            float up = level - 1f;
            R2API.RecalculateStatsAPI.StatHookEventArgs args = R2API.RecalculateStatsAPI.Collect(this);
            maxHealth = baseMaxHealth + levelMaxHealth * up;
            maxShield = baseMaxShield + levelMaxShield * up;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * up + args.baseMoveSpeedAdd) * (isSprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * up;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * up;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * up;
            crit = baseCrit + levelCrit * up;
            armor = baseArmor + levelArmor * up;
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public int GetBuffCount(BuffIndex buffType) => _buffs.TryGetValue(buffType, out int count) ? count : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            if (newCount > 0) _buffs[buffType] = newCount;
            else _buffs.Remove(buffType);
            RecalculateStats();
        }
        public void AddBuff(BuffDef buffDef) { if (buffDef) SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef) + 1); }
        /// <summary>
        /// The duration is ignored, so the stack never expires, where the game removes it when its
        /// time runs out.
        /// </summary>
        public void AddTimedBuff(BuffDef buffDef, float duration) => AddBuff(buffDef);

        internal void OnInventoryChanged()
        {
            RecalculateStats();
            onInventoryChanged?.Invoke();
        }

        /// <summary>
        /// Does nothing here; the game plays the body's jump effects.
        /// </summary>
        public void TriggerJumpEventGlobally() { }
        public string GetUserName() => Language.GetString(baseNameToken);
    }
}
