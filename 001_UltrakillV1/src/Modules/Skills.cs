/*
 * Builds every skill definition for the V1 character, registers them and its entity states with
 * R2API's content system, gives each one its icon, and installs a default loadout on the V1 body
 * prefab. Init runs the steps in a fixed order: states are registered, definitions are created and
 * stored in the static fields, icons are attached to those definitions, and then the body's skill
 * slots and Body state machine are configured. After Init, GetWeaponSkills maps a weapon type to
 * one of the stored primary and secondary definitions. Each slot is wrapped in its own one-variant
 * SkillFamily.
 */
using UltrakillV1.SkillStates;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UltrakillV1.Components;
using static UltrakillV1.Components.V1WeaponManager;

namespace UltrakillV1.Modules {
    /// <summary>
    /// Static registry of V1 skill definitions. Every public field is null until CreateSkillDefs
    /// runs inside Init, so read them only after Init has finished.
    /// </summary>
    public static class Skills {
        // ===== PRIMARY STASHES (set during CreateSkillDefs) =====
        public static SkillDef PrimaryPiercerSkillDef;

        // ===== SECONDARY STASHES =====
        public static SkillDef SecondaryCoinSkillDef;
        /// <summary>
        /// Gated by V1GunSkillDef with the PiercerBeam gate. GetWeaponSkills pairs it with the
        /// piercer primary for the RevolverPiercer weapon type.
        /// </summary>
        public static SkillDef SecondaryPiercerChargeSkillDef;

        /// <summary>
        /// The two shotgun secondaries share this one primary definition, so changing it affects
        /// both the Shotgun and ShotgunPump weapon types.
        /// </summary>
        public static SkillDef PrimaryShotgunSkillDef;
        public static SkillDef SecondaryShotgunBombSkillDef;
        public static SkillDef SecondaryShotgunPumpSkillDef;

        /// <summary>
        /// Two weapon types use the magnet secondary: Nailgun and SawbladeAttractor.
        /// </summary>
        public static SkillDef PrimaryNailgunSkillDef;
        public static SkillDef SecondaryNailgunMagnetSkillDef;

        public static SkillDef PrimaryNailgunOverheatSkillDef;
        public static SkillDef SecondaryNailgunHeatsinkSkillDef;

        /// <summary>
        /// Both sawblade weapon types use this primary. SawbladeOverheat pairs it with the super
        /// saw secondary.
        /// </summary>
        public static SkillDef PrimarySawbladeSkillDef;
        public static SkillDef SecondarySuperSawSkillDef;

        public static SkillDef PrimaryRailcannonSkillDef;
        public static SkillDef SecondaryRailcannonZoomSkillDef;

        /// <summary>
        /// Only the RailgunScope state machine runs the railgun secondary, and its icon comes from
        /// RailgunAssets instead of the generic icon loader.
        /// </summary>
        public static SkillDef PrimaryRailgunSkillDef;
        public static SkillDef SecondaryRailgunScopeSkillDef;

        /// <summary>
        /// Both rocket secondaries are built by LauncherSecondary. Both rocket weapon types share
        /// the single rocket primary.
        /// </summary>
        public static SkillDef PrimaryRocketSkillDef;
        public static SkillDef SecondaryRocketFreezeSkillDef;
        public static SkillDef SecondaryRocketCannonballSkillDef;

        /// <summary>
        /// The dash and Feedbacker definitions do not change with the weapon. AssignSkillsToBody
        /// places them in the utility and special slots.
        /// </summary>
        public static SkillDef UtilityDashSkillDef;
        public static SkillDef SpecialFeedbackerSkillDef;

        /// <summary>
        /// Order matters here. AssignIcons and AssignSkillsToBody read the fields that
        /// CreateSkillDefs fills. Calling them earlier would make SetIcon skip every skill and
        /// AssignSkill return without building any family.
        /// </summary>
        public static void Init() {
            RegisterEntityStates();
            CreateSkillDefs();
            AssignIcons();
            AssignSkillsToBody();
        }

        /// <summary>
        /// Adds every custom entity state type to R2API's content so the game's state catalog knows
        /// them. Activation states and the Body main state must resolve to registered types for the
        /// SerializableEntityStateType values built below to work.
        /// </summary>
        private static void RegisterEntityStates() {
            ContentAddition.AddEntityState<V1MainState>(out _);
            ContentAddition.AddEntityState<RevolverPiercerFire>(out _);
            ContentAddition.AddEntityState<RevolverCoinToss>(out _);
            ContentAddition.AddEntityState<RevolverPiercerCharge>(out _);
            ContentAddition.AddEntityState<ShotgunFire>(out _);
            ContentAddition.AddEntityState<ShotgunBomb>(out _);
            ContentAddition.AddEntityState<ShotgunCoreCharge>(out _);
            ContentAddition.AddEntityState<ShotgunPump>(out _);
            ContentAddition.AddEntityState<NailgunFire>(out _);
            ContentAddition.AddEntityState<NailgunMagnet>(out _);
            ContentAddition.AddEntityState<NailgunOverheatFire>(out _);
            ContentAddition.AddEntityState<NailgunHeatsink>(out _);
            ContentAddition.AddEntityState<RailcannonFire>(out _);
            ContentAddition.AddEntityState<RailgunFire>(out _);
            ContentAddition.AddEntityState<RocketFire>(out _);
            ContentAddition.AddEntityState<SawbladeFire>(out _);
            ContentAddition.AddEntityState<SuperSaw>(out _);
            ContentAddition.AddEntityState<FeedbackerPunch>(out _);
            ContentAddition.AddEntityState<V1DashState>(out _);
            ContentAddition.AddEntityState<V1ParryFreezeState>(out _);
        }

        /// <summary>
        /// Creates each SkillDef, sets its stock, recharge, interrupt and input rules, and passes
        /// it to ContentAddition.AddSkillDef so the skill catalog includes it. Definitions that
        /// need a readiness gate are created as V1GunSkillDef and cast to reach Gate, because the
        /// fields are typed SkillDef.
        /// </summary>
        private static void CreateSkillDefs() {
            // ---------- Piercer primary ----------
            PrimaryPiercerSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)PrimaryPiercerSkillDef).Gate = V1GunSkillDef.ReadyGate.GunReady;
            // Piercer primary. It uses the GunReady gate and runs RevolverPiercerFire on the
            // Weapon state machine.
            PrimaryPiercerSkillDef.skillName = "V1_RevolverPiercer";
            PrimaryPiercerSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_PIERCER_NAME";
            PrimaryPiercerSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_PIERCER_DESC";
            PrimaryPiercerSkillDef.activationState = new SerializableEntityStateType(typeof(RevolverPiercerFire));
            PrimaryPiercerSkillDef.activationStateMachineName = "Weapon";
            // requiredStock 1 with stockToConsume 0 means firing needs one stock but spends none.
            // With baseMaxStock 1 and fullRestockOnAssign, the stock stays at 1 unless something
            // else lowers it. Because mustKeyPress is false, holding the button keeps activating
            // it.
            PrimaryPiercerSkillDef.baseMaxStock = 1;
            PrimaryPiercerSkillDef.baseRechargeInterval = 0f;
            PrimaryPiercerSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryPiercerSkillDef.canceledFromSprinting = false;
            PrimaryPiercerSkillDef.cancelSprintingOnActivation = false;
            PrimaryPiercerSkillDef.fullRestockOnAssign = true;
            // Any is the lowest interrupt priority. This activation can start only when the Weapon
            // machine's current state accepts Any-level interruptions.
            PrimaryPiercerSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            PrimaryPiercerSkillDef.isCombatSkill = true;
            PrimaryPiercerSkillDef.mustKeyPress = false;
            PrimaryPiercerSkillDef.rechargeStock = 1;
            PrimaryPiercerSkillDef.requiredStock = 1;
            PrimaryPiercerSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryPiercerSkillDef);

            // ---------- Coin toss secondary ----------
            SecondaryCoinSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Coin toss is a plain SkillDef with no gate. It runs RevolverCoinToss on the Weapon
            // machine.
            SecondaryCoinSkillDef.skillName = "V1_CoinToss";
            SecondaryCoinSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_COIN_NAME";
            SecondaryCoinSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_COIN_DESC";
            SecondaryCoinSkillDef.activationState = new SerializableEntityStateType(typeof(RevolverCoinToss));
            SecondaryCoinSkillDef.activationStateMachineName = "Weapon";
            // Up to four stocks, recharging one every 4 s. From empty, the stock would refill in 4
            // × 4 = 16 s. Activation itself spends none, because stockToConsume is 0.
            SecondaryCoinSkillDef.baseMaxStock = 4;
            SecondaryCoinSkillDef.baseRechargeInterval = 4f;
            SecondaryCoinSkillDef.beginSkillCooldownOnSkillEnd = true;
            SecondaryCoinSkillDef.canceledFromSprinting = false;
            SecondaryCoinSkillDef.cancelSprintingOnActivation = false;
            SecondaryCoinSkillDef.fullRestockOnAssign = true;
            SecondaryCoinSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            SecondaryCoinSkillDef.isCombatSkill = true;
            SecondaryCoinSkillDef.mustKeyPress = true;
            SecondaryCoinSkillDef.rechargeStock = 1;
            // requiredStock 0 allows activation even at zero stock, so the SkillDef's stock check
            // never blocks a toss. mustKeyPress limits it to one activation per press.
            SecondaryCoinSkillDef.requiredStock = 0;
            SecondaryCoinSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryCoinSkillDef);

            // ---------- Piercer beam charge secondary ----------
            SecondaryPiercerChargeSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)SecondaryPiercerChargeSkillDef).Gate = V1GunSkillDef.ReadyGate.PiercerBeam;
            // Piercer charge secondary. It runs RevolverPiercerCharge on the Weapon machine behind
            // the PiercerBeam gate.
            SecondaryPiercerChargeSkillDef.skillName = "V1_PiercerCharge";
            SecondaryPiercerChargeSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_PIERCER_NAME";
            SecondaryPiercerChargeSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_PIERCER_DESC";
            SecondaryPiercerChargeSkillDef.activationState = new SerializableEntityStateType(typeof(RevolverPiercerCharge));
            SecondaryPiercerChargeSkillDef.activationStateMachineName = "Weapon";
            SecondaryPiercerChargeSkillDef.baseMaxStock = 1;
            // The 2.5 s recharge with beginSkillCooldownOnSkillEnd means any recharge counts from
            // when the charge state exits, not from when it starts.
            SecondaryPiercerChargeSkillDef.baseRechargeInterval = 2.5f;
            SecondaryPiercerChargeSkillDef.beginSkillCooldownOnSkillEnd = true;
            SecondaryPiercerChargeSkillDef.canceledFromSprinting = false;
            SecondaryPiercerChargeSkillDef.cancelSprintingOnActivation = false;
            SecondaryPiercerChargeSkillDef.fullRestockOnAssign = true;
            SecondaryPiercerChargeSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            SecondaryPiercerChargeSkillDef.isCombatSkill = true;
            SecondaryPiercerChargeSkillDef.mustKeyPress = true;
            SecondaryPiercerChargeSkillDef.rechargeStock = 1;
            SecondaryPiercerChargeSkillDef.requiredStock = 0;
            SecondaryPiercerChargeSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryPiercerChargeSkillDef);

            // ---------- Utility: V1 Dash ----------
            UtilityDashSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Dash utility, a plain SkillDef that runs V1DashState.
            UtilityDashSkillDef.skillName = "V1_Dash";
            UtilityDashSkillDef.skillNameToken = "ULTRAKILL_V1_UTILITY_DASH_NAME";
            UtilityDashSkillDef.skillDescriptionToken = "ULTRAKILL_V1_UTILITY_DASH_DESC";
            UtilityDashSkillDef.activationState = new SerializableEntityStateType(typeof(V1DashState));
            // It runs on the Slide state machine, not Weapon, so a dash can run alongside whatever
            // the Weapon machine is doing. isCombatSkill false keeps dashing from counting as
            // combat use.
            UtilityDashSkillDef.activationStateMachineName = "Slide";
            UtilityDashSkillDef.baseMaxStock = 1;
            UtilityDashSkillDef.baseRechargeInterval = 0f;
            UtilityDashSkillDef.beginSkillCooldownOnSkillEnd = true;
            UtilityDashSkillDef.canceledFromSprinting = false;
            UtilityDashSkillDef.cancelSprintingOnActivation = false;
            UtilityDashSkillDef.fullRestockOnAssign = true;
            UtilityDashSkillDef.interruptPriority = global::EntityStates.InterruptPriority.PrioritySkill;
            UtilityDashSkillDef.isCombatSkill = false;
            UtilityDashSkillDef.mustKeyPress = true;
            UtilityDashSkillDef.rechargeStock = 1;
            UtilityDashSkillDef.requiredStock = 0;
            UtilityDashSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(UtilityDashSkillDef);

            // ---------- Shotgun primary ----------
            PrimaryShotgunSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)PrimaryShotgunSkillDef).Gate = V1GunSkillDef.ReadyGate.GunReady;
            // Shotgun primary with the GunReady gate. It runs ShotgunFire on the Weapon machine.
            PrimaryShotgunSkillDef.skillName = "V1_Shotgun";
            PrimaryShotgunSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_SHOTGUN_NAME";
            PrimaryShotgunSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_SHOTGUN_DESC";
            PrimaryShotgunSkillDef.activationState = new SerializableEntityStateType(typeof(ShotgunFire));
            PrimaryShotgunSkillDef.activationStateMachineName = "Weapon";
            // interruptPriority is never set on this definition, so it keeps SkillDef's default.
            // Set it explicitly if the primary must match the other guns.
            PrimaryShotgunSkillDef.canceledFromSprinting = false;
            PrimaryShotgunSkillDef.cancelSprintingOnActivation = false;
            PrimaryShotgunSkillDef.baseMaxStock = 1;
            PrimaryShotgunSkillDef.baseRechargeInterval = 0f;
            PrimaryShotgunSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryShotgunSkillDef.fullRestockOnAssign = true;
            PrimaryShotgunSkillDef.isCombatSkill = true;
            PrimaryShotgunSkillDef.mustKeyPress = false;
            PrimaryShotgunSkillDef.rechargeStock = 1;
            PrimaryShotgunSkillDef.requiredStock = 1;
            PrimaryShotgunSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryShotgunSkillDef);

            // ---------- Shotgun core eject secondary ----------
            SecondaryShotgunBombSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)SecondaryShotgunBombSkillDef).Gate = V1GunSkillDef.ReadyGate.CoreEject;
            // Core eject secondary. Activation enters ShotgunCoreCharge rather than ShotgunBomb,
            // and the CoreEject gate applies. Holding the button re-triggers it because
            // mustKeyPress is false.
            SecondaryShotgunBombSkillDef.skillName = "V1_ShotgunBomb";
            SecondaryShotgunBombSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_SHOTGUN_NAME";
            SecondaryShotgunBombSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_SHOTGUN_DESC";
            SecondaryShotgunBombSkillDef.activationState = new SerializableEntityStateType(typeof(ShotgunCoreCharge));
            SecondaryShotgunBombSkillDef.activationStateMachineName = "Weapon";
            SecondaryShotgunBombSkillDef.canceledFromSprinting = false;
            SecondaryShotgunBombSkillDef.cancelSprintingOnActivation = false;
            SecondaryShotgunBombSkillDef.baseMaxStock = 1;
            // A 1 s recharge interval with requiredStock 0 and stockToConsume 0. As with the other
            // secondaries here, activation alone never lowers the stock.
            SecondaryShotgunBombSkillDef.baseRechargeInterval = 1f;
            SecondaryShotgunBombSkillDef.beginSkillCooldownOnSkillEnd = true;
            SecondaryShotgunBombSkillDef.fullRestockOnAssign = true;
            SecondaryShotgunBombSkillDef.isCombatSkill = true;
            SecondaryShotgunBombSkillDef.mustKeyPress = false;
            SecondaryShotgunBombSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            SecondaryShotgunBombSkillDef.rechargeStock = 1;
            SecondaryShotgunBombSkillDef.requiredStock = 0;
            SecondaryShotgunBombSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryShotgunBombSkillDef);

            // ---------- Shotgun pump secondary ----------
            SecondaryShotgunPumpSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)SecondaryShotgunPumpSkillDef).Gate = V1GunSkillDef.ReadyGate.GunReady;
            // Pump secondary. It shares the GunReady gate with the shotgun primary and runs
            // ShotgunPump.
            SecondaryShotgunPumpSkillDef.skillName = "V1_ShotgunPump";
            SecondaryShotgunPumpSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_PUMP_NAME";
            SecondaryShotgunPumpSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_PUMP_DESC";
            SecondaryShotgunPumpSkillDef.activationState = new SerializableEntityStateType(typeof(ShotgunPump));
            SecondaryShotgunPumpSkillDef.activationStateMachineName = "Weapon";
            SecondaryShotgunPumpSkillDef.baseMaxStock = 1;
            SecondaryShotgunPumpSkillDef.baseRechargeInterval = 0f;
            SecondaryShotgunPumpSkillDef.canceledFromSprinting = false;
            SecondaryShotgunPumpSkillDef.cancelSprintingOnActivation = false;
            SecondaryShotgunPumpSkillDef.fullRestockOnAssign = true;
            SecondaryShotgunPumpSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            // isCombatSkill false, so using the pump is not treated as a combat skill use.
            // beginSkillCooldownOnSkillEnd is not set and keeps its default.
            SecondaryShotgunPumpSkillDef.isCombatSkill = false;
            SecondaryShotgunPumpSkillDef.mustKeyPress = false;
            SecondaryShotgunPumpSkillDef.rechargeStock = 1;
            SecondaryShotgunPumpSkillDef.requiredStock = 0;
            SecondaryShotgunPumpSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryShotgunPumpSkillDef);

            // ---------- Nailgun primary ----------
            PrimaryNailgunSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Nailgun primary, a plain SkillDef with no gate. It needs one stock to fire but
            // spends none, and holding the button keeps firing.
            PrimaryNailgunSkillDef.skillName = "V1_Nailgun";
            PrimaryNailgunSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_NAILGUN_NAME";
            PrimaryNailgunSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_NAILGUN_DESC";
            PrimaryNailgunSkillDef.activationState = new SerializableEntityStateType(typeof(NailgunFire));
            PrimaryNailgunSkillDef.activationStateMachineName = "Weapon";
            PrimaryNailgunSkillDef.canceledFromSprinting = false;
            PrimaryNailgunSkillDef.cancelSprintingOnActivation = false;
            PrimaryNailgunSkillDef.baseMaxStock = 1;
            PrimaryNailgunSkillDef.baseRechargeInterval = 0f;
            PrimaryNailgunSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryNailgunSkillDef.fullRestockOnAssign = true;
            PrimaryNailgunSkillDef.isCombatSkill = true;
            PrimaryNailgunSkillDef.mustKeyPress = false;
            PrimaryNailgunSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            PrimaryNailgunSkillDef.rechargeStock = 1;
            PrimaryNailgunSkillDef.requiredStock = 1;
            PrimaryNailgunSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryNailgunSkillDef);

            // ---------- Magnet secondary ----------
            SecondaryNailgunMagnetSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            SecondaryNailgunMagnetSkillDef.skillName = "V1_NailgunMagnet";
            SecondaryNailgunMagnetSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_NAILGUN_NAME";
            SecondaryNailgunMagnetSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_NAILGUN_DESC";
            SecondaryNailgunMagnetSkillDef.activationState = new SerializableEntityStateType(typeof(NailgunMagnet));
            SecondaryNailgunMagnetSkillDef.activationStateMachineName = "Weapon";
            SecondaryNailgunMagnetSkillDef.canceledFromSprinting = false;
            SecondaryNailgunMagnetSkillDef.cancelSprintingOnActivation = false;
            // Three stocks, recharging every 1/3 s (about 0.333 s). A full refill from empty takes
            // 3 × 1/3 = 1 s.
            SecondaryNailgunMagnetSkillDef.baseMaxStock = 3;
            SecondaryNailgunMagnetSkillDef.baseRechargeInterval = 1f / 3f;
            SecondaryNailgunMagnetSkillDef.interruptPriority = global::EntityStates.InterruptPriority.PrioritySkill;
            SecondaryNailgunMagnetSkillDef.beginSkillCooldownOnSkillEnd = true;
            SecondaryNailgunMagnetSkillDef.fullRestockOnAssign = true;
            SecondaryNailgunMagnetSkillDef.isCombatSkill = true;
            SecondaryNailgunMagnetSkillDef.mustKeyPress = true;
            SecondaryNailgunMagnetSkillDef.rechargeStock = 1;
            SecondaryNailgunMagnetSkillDef.requiredStock = 0;
            SecondaryNailgunMagnetSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryNailgunMagnetSkillDef);

            // ---------- Nailgun overheat primary ----------
            PrimaryNailgunOverheatSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Overheat primary with requiredStock 0, so it can activate at any stock.
            // beginSkillCooldownOnSkillEnd is not set and stays at SkillDef's default.
            PrimaryNailgunOverheatSkillDef.skillName = "V1_NailgunOverheat";
            PrimaryNailgunOverheatSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_NAILGUN_OVERHEAT_NAME";
            PrimaryNailgunOverheatSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_NAILGUN_OVERHEAT_DESC";
            PrimaryNailgunOverheatSkillDef.activationState = new SerializableEntityStateType(typeof(NailgunOverheatFire));
            PrimaryNailgunOverheatSkillDef.activationStateMachineName = "Weapon";
            PrimaryNailgunOverheatSkillDef.canceledFromSprinting = false;
            PrimaryNailgunOverheatSkillDef.cancelSprintingOnActivation = false;
            PrimaryNailgunOverheatSkillDef.baseMaxStock = 1;
            PrimaryNailgunOverheatSkillDef.baseRechargeInterval = 0f;
            PrimaryNailgunOverheatSkillDef.fullRestockOnAssign = true;
            PrimaryNailgunOverheatSkillDef.isCombatSkill = true;
            PrimaryNailgunOverheatSkillDef.mustKeyPress = false;
            PrimaryNailgunOverheatSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            PrimaryNailgunOverheatSkillDef.rechargeStock = 1;
            PrimaryNailgunOverheatSkillDef.requiredStock = 0;
            PrimaryNailgunOverheatSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryNailgunOverheatSkillDef);

            // Heatsink secondary for the NailgunOverheat weapon type. It runs NailgunHeatsink on
            // the Weapon machine with PrioritySkill, so it can start over states that accept up to
            // that priority.
            SecondaryNailgunHeatsinkSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            SecondaryNailgunHeatsinkSkillDef.skillName = "V1_NailgunHeatsink";
            SecondaryNailgunHeatsinkSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_NAILGUN_OVERHEAT_NAME";
            SecondaryNailgunHeatsinkSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_NAILGUN_OVERHEAT_DESC";
            SecondaryNailgunHeatsinkSkillDef.activationState = new SerializableEntityStateType(typeof(NailgunHeatsink));
            SecondaryNailgunHeatsinkSkillDef.activationStateMachineName = "Weapon";
            SecondaryNailgunHeatsinkSkillDef.canceledFromSprinting = false;
            SecondaryNailgunHeatsinkSkillDef.cancelSprintingOnActivation = false;
            // Two stocks at 8 s each. A full refill from empty takes 2 × 8 = 16 s.
            SecondaryNailgunHeatsinkSkillDef.baseMaxStock = 2;
            SecondaryNailgunHeatsinkSkillDef.baseRechargeInterval = 8f;
            SecondaryNailgunHeatsinkSkillDef.interruptPriority = global::EntityStates.InterruptPriority.PrioritySkill;
            SecondaryNailgunHeatsinkSkillDef.fullRestockOnAssign = true;
            SecondaryNailgunHeatsinkSkillDef.isCombatSkill = true;
            SecondaryNailgunHeatsinkSkillDef.mustKeyPress = true;
            SecondaryNailgunHeatsinkSkillDef.rechargeStock = 1;
            SecondaryNailgunHeatsinkSkillDef.requiredStock = 0;
            SecondaryNailgunHeatsinkSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryNailgunHeatsinkSkillDef);

            // ---------- Sawblade launcher primary ----------
            PrimarySawbladeSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Sawblade primary, a plain SkillDef with Any priority and no stock requirement. Both
            // sawblade weapon types use it.
            PrimarySawbladeSkillDef.skillName = "V1_SawbladeLauncher";
            PrimarySawbladeSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_SAWBLADE_NAME";
            PrimarySawbladeSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_SAWBLADE_DESC";
            PrimarySawbladeSkillDef.activationState = new SerializableEntityStateType(typeof(SawbladeFire));
            PrimarySawbladeSkillDef.activationStateMachineName = "Weapon";
            PrimarySawbladeSkillDef.canceledFromSprinting = false;
            PrimarySawbladeSkillDef.cancelSprintingOnActivation = false;
            PrimarySawbladeSkillDef.baseMaxStock = 1;
            PrimarySawbladeSkillDef.baseRechargeInterval = 0f;
            PrimarySawbladeSkillDef.fullRestockOnAssign = true;
            PrimarySawbladeSkillDef.isCombatSkill = true;
            PrimarySawbladeSkillDef.mustKeyPress = false;
            PrimarySawbladeSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            PrimarySawbladeSkillDef.rechargeStock = 1;
            PrimarySawbladeSkillDef.requiredStock = 0;
            PrimarySawbladeSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimarySawbladeSkillDef);

            // ---------- Super Saw secondary ----------
            SecondarySuperSawSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            // Super saw secondary with an 8 s interval and one stock. mustKeyPress makes each
            // press a single activation.
            SecondarySuperSawSkillDef.skillName = "V1_SuperSaw";
            SecondarySuperSawSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_SUPERSAW_NAME";
            SecondarySuperSawSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_SUPERSAW_DESC";
            SecondarySuperSawSkillDef.activationState = new SerializableEntityStateType(typeof(SuperSaw));
            SecondarySuperSawSkillDef.activationStateMachineName = "Weapon";
            SecondarySuperSawSkillDef.canceledFromSprinting = false;
            SecondarySuperSawSkillDef.cancelSprintingOnActivation = false;
            SecondarySuperSawSkillDef.baseMaxStock = 1;
            SecondarySuperSawSkillDef.baseRechargeInterval = 8f;
            SecondarySuperSawSkillDef.interruptPriority = global::EntityStates.InterruptPriority.PrioritySkill;
            SecondarySuperSawSkillDef.fullRestockOnAssign = true;
            SecondarySuperSawSkillDef.isCombatSkill = true;
            SecondarySuperSawSkillDef.mustKeyPress = true;
            SecondarySuperSawSkillDef.rechargeStock = 1;
            SecondarySuperSawSkillDef.requiredStock = 0;
            SecondarySuperSawSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondarySuperSawSkillDef);

            // ---------- Railcannon primary ----------
            PrimaryRailcannonSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)PrimaryRailcannonSkillDef).Gate = V1GunSkillDef.ReadyGate.Railcannon;
            // Railcannon primary with the Railcannon gate. mustKeyPress true means holding the
            // button cannot chain shots; every activation needs a new press.
            PrimaryRailcannonSkillDef.skillName = "V1_RailcannonElectric";
            PrimaryRailcannonSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_RAILCANNON_NAME";
            PrimaryRailcannonSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_RAILCANNON_DESC";
            PrimaryRailcannonSkillDef.activationState = new SerializableEntityStateType(typeof(RailcannonFire));
            PrimaryRailcannonSkillDef.activationStateMachineName = "Weapon";
            PrimaryRailcannonSkillDef.canceledFromSprinting = false;
            PrimaryRailcannonSkillDef.cancelSprintingOnActivation = false;
            PrimaryRailcannonSkillDef.baseMaxStock = 1;
            PrimaryRailcannonSkillDef.baseRechargeInterval = 0f;
            PrimaryRailcannonSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryRailcannonSkillDef.fullRestockOnAssign = true;
            PrimaryRailcannonSkillDef.isCombatSkill = true;
            PrimaryRailcannonSkillDef.mustKeyPress = true;
            PrimaryRailcannonSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            PrimaryRailcannonSkillDef.rechargeStock = 1;
            PrimaryRailcannonSkillDef.requiredStock = 0;
            PrimaryRailcannonSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryRailcannonSkillDef);

            // Railcannon zoom secondary. It targets its own RailcannonZoom machine, so it never
            // interrupts the Weapon machine.
            SecondaryRailcannonZoomSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            SecondaryRailcannonZoomSkillDef.skillName = "V1_RailcannonZoom";
            SecondaryRailcannonZoomSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_RAILCANNON_NAME";
            SecondaryRailcannonZoomSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_RAILCANNON_DESC";
            // The activation state is the stock Idle state, so activating only puts the
            // RailcannonZoom machine into Idle. The definition adds no behaviour beyond that.
            SecondaryRailcannonZoomSkillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Idle));
            SecondaryRailcannonZoomSkillDef.activationStateMachineName = "RailcannonZoom";
            SecondaryRailcannonZoomSkillDef.canceledFromSprinting = false;
            SecondaryRailcannonZoomSkillDef.cancelSprintingOnActivation = false;
            SecondaryRailcannonZoomSkillDef.baseMaxStock = 1;
            SecondaryRailcannonZoomSkillDef.baseRechargeInterval = 0f;
            SecondaryRailcannonZoomSkillDef.fullRestockOnAssign = true;
            SecondaryRailcannonZoomSkillDef.isCombatSkill = false;
            SecondaryRailcannonZoomSkillDef.mustKeyPress = false;
            SecondaryRailcannonZoomSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            SecondaryRailcannonZoomSkillDef.rechargeStock = 1;
            SecondaryRailcannonZoomSkillDef.requiredStock = 0;
            SecondaryRailcannonZoomSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryRailcannonZoomSkillDef);

            // ---------- Railgun ----------
            PrimaryRailgunSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)PrimaryRailgunSkillDef).Gate = V1GunSkillDef.ReadyGate.Railgun;
            // Railgun primary with the Railgun gate. Like the railcannon, it needs a fresh key
            // press for every shot.
            PrimaryRailgunSkillDef.skillName = "V1_Railgun";
            PrimaryRailgunSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_RAILGUN_NAME";
            PrimaryRailgunSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_RAILGUN_DESC";
            PrimaryRailgunSkillDef.activationState = new SerializableEntityStateType(typeof(RailgunFire));
            PrimaryRailgunSkillDef.activationStateMachineName = "Weapon";
            PrimaryRailgunSkillDef.canceledFromSprinting = false;
            PrimaryRailgunSkillDef.cancelSprintingOnActivation = false;
            PrimaryRailgunSkillDef.baseMaxStock = 1;
            PrimaryRailgunSkillDef.baseRechargeInterval = 0f;
            PrimaryRailgunSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryRailgunSkillDef.fullRestockOnAssign = true;
            PrimaryRailgunSkillDef.isCombatSkill = true;
            PrimaryRailgunSkillDef.mustKeyPress = true;
            PrimaryRailgunSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Skill;
            PrimaryRailgunSkillDef.rechargeStock = 1;
            PrimaryRailgunSkillDef.requiredStock = 0;
            PrimaryRailgunSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryRailgunSkillDef);

            // Railgun scope secondary. It sets its own RailgunScope machine to Idle on activation
            // and has a 1.5 s interval. Its icon is set from RailgunAssets in AssignIcons.
            SecondaryRailgunScopeSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            SecondaryRailgunScopeSkillDef.skillName = "V1_RailgunScope";
            SecondaryRailgunScopeSkillDef.skillNameToken = "ULTRAKILL_V1_SECONDARY_RAILGUN_NAME";
            SecondaryRailgunScopeSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SECONDARY_RAILGUN_DESC";
            SecondaryRailgunScopeSkillDef.activationState = new SerializableEntityStateType(typeof(EntityStates.Idle));
            SecondaryRailgunScopeSkillDef.activationStateMachineName = "RailgunScope";
            SecondaryRailgunScopeSkillDef.canceledFromSprinting = false;
            SecondaryRailgunScopeSkillDef.cancelSprintingOnActivation = false;
            SecondaryRailgunScopeSkillDef.baseMaxStock = 1;
            SecondaryRailgunScopeSkillDef.baseRechargeInterval = 1.5f;
            SecondaryRailgunScopeSkillDef.fullRestockOnAssign = true;
            SecondaryRailgunScopeSkillDef.isCombatSkill = false;
            SecondaryRailgunScopeSkillDef.mustKeyPress = false;
            SecondaryRailgunScopeSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            SecondaryRailgunScopeSkillDef.rechargeStock = 1;
            SecondaryRailgunScopeSkillDef.requiredStock = 0;
            SecondaryRailgunScopeSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(SecondaryRailgunScopeSkillDef);

            // ---------- Rocket variants ----------
            PrimaryRocketSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)PrimaryRocketSkillDef).Gate = V1GunSkillDef.ReadyGate.Rocket;
            // Rocket primary with the Rocket gate and Any priority. Both rocket weapon types share
            // it.
            PrimaryRocketSkillDef.skillName = "V1_RocketLauncher";
            PrimaryRocketSkillDef.skillNameToken = "ULTRAKILL_V1_PRIMARY_ROCKET_NAME";
            PrimaryRocketSkillDef.skillDescriptionToken = "ULTRAKILL_V1_PRIMARY_ROCKET_DESC";
            PrimaryRocketSkillDef.activationState = new SerializableEntityStateType(typeof(RocketFire));
            PrimaryRocketSkillDef.activationStateMachineName = "Weapon";
            PrimaryRocketSkillDef.canceledFromSprinting = false;
            PrimaryRocketSkillDef.cancelSprintingOnActivation = false;
            PrimaryRocketSkillDef.baseMaxStock = 1;
            PrimaryRocketSkillDef.baseRechargeInterval = 0f;
            PrimaryRocketSkillDef.beginSkillCooldownOnSkillEnd = true;
            PrimaryRocketSkillDef.fullRestockOnAssign = true;
            PrimaryRocketSkillDef.isCombatSkill = true;
            PrimaryRocketSkillDef.mustKeyPress = false;
            PrimaryRocketSkillDef.interruptPriority = global::EntityStates.InterruptPriority.Any;
            PrimaryRocketSkillDef.rechargeStock = 1;
            PrimaryRocketSkillDef.requiredStock = 0;
            PrimaryRocketSkillDef.stockToConsume = 0;
            ContentAddition.AddSkillDef(PrimaryRocketSkillDef);

            // Both rocket secondaries come from one builder. Each differs only in name, token stem
            // and recharge interval, which is 5 s for freeze and 8 s for cannonball.
            SecondaryRocketFreezeSkillDef = LauncherSecondary("V1_RocketFreeze", "SECONDARY_ROCKET_FREEZE", 5f);
            SecondaryRocketCannonballSkillDef = LauncherSecondary("V1_RocketCannonball", "SECONDARY_ROCKET_CANNONBALL", 8f);

            // ---------- Feedbacker special ----------
            SpecialFeedbackerSkillDef = ScriptableObject.CreateInstance<V1GunSkillDef>();
            ((V1GunSkillDef)SpecialFeedbackerSkillDef).Gate = V1GunSkillDef.ReadyGate.Fist;
            // Feedbacker special with the Fist gate. It runs FeedbackerPunch on the Weapon machine
            // with PrioritySkill, so it can cut into states that a Skill-priority activation could
            // not.
            SpecialFeedbackerSkillDef.skillName = "V1_Feedbacker";
            SpecialFeedbackerSkillDef.skillNameToken = "ULTRAKILL_V1_SPECIAL_PUNCH_NAME";
            SpecialFeedbackerSkillDef.skillDescriptionToken = "ULTRAKILL_V1_SPECIAL_PUNCH_DESC";
            SpecialFeedbackerSkillDef.activationState = new SerializableEntityStateType(typeof(FeedbackerPunch));
            SpecialFeedbackerSkillDef.activationStateMachineName = "Weapon";
            // Two stocks, recharging one every 0.8 s.
            SpecialFeedbackerSkillDef.baseMaxStock = 2;
            SpecialFeedbackerSkillDef.baseRechargeInterval = 0.8f;
            // False starts the recharge as soon as stock is spent, not when the punch state exits.
            // Punching twice empties the stock; the first stock returns 0.8 s later and the second
            // at 1.6 s.
            SpecialFeedbackerSkillDef.beginSkillCooldownOnSkillEnd = false;
            SpecialFeedbackerSkillDef.canceledFromSprinting = false;
            SpecialFeedbackerSkillDef.cancelSprintingOnActivation = false;
            SpecialFeedbackerSkillDef.fullRestockOnAssign = true;
            SpecialFeedbackerSkillDef.interruptPriority = global::EntityStates.InterruptPriority.PrioritySkill;
            SpecialFeedbackerSkillDef.isCombatSkill = true;
            SpecialFeedbackerSkillDef.mustKeyPress = true;
            SpecialFeedbackerSkillDef.rechargeStock = 1;
            // This is the only definition here that spends stock on activation. It needs one stock
            // and consumes one, so the punch is limited by its charges.
            SpecialFeedbackerSkillDef.requiredStock = 1;
            SpecialFeedbackerSkillDef.stockToConsume = 1;
            ContentAddition.AddSkillDef(SpecialFeedbackerSkillDef);
        }

        /// <summary>
        /// Builds a rocket-launcher secondary with a given skill name, token stem and recharge
        /// interval. It registers the definition before returning it, so callers only store the
        /// result.
        /// </summary>
        private static SkillDef LauncherSecondary(string name, string token, float iconRecharge) {
            SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.skillName = name;
            // The tokens come from the stem. For example, "SECONDARY_ROCKET_FREEZE" becomes
            // "ULTRAKILL_V1_SECONDARY_ROCKET_FREEZE_NAME" and
            // "ULTRAKILL_V1_SECONDARY_ROCKET_FREEZE_DESC".
            skill.skillNameToken = "ULTRAKILL_V1_" + token + "_NAME";
            skill.skillDescriptionToken = "ULTRAKILL_V1_" + token + "_DESC";
            skill.activationState = new SerializableEntityStateType(typeof(EntityStates.Idle));
            // Both variants target the RocketLauncher machine with the Idle state. Activating only
            // switches that machine to Idle and never touches Weapon.
            skill.activationStateMachineName = "RocketLauncher";
            skill.canceledFromSprinting = false;
            skill.cancelSprintingOnActivation = false;
            skill.baseMaxStock = 1;
            skill.baseRechargeInterval = iconRecharge;
            skill.fullRestockOnAssign = true;
            skill.isCombatSkill = true;
            skill.mustKeyPress = false;
            skill.interruptPriority = global::EntityStates.InterruptPriority.Any;
            skill.rechargeStock = 1;
            skill.requiredStock = 0;
            skill.stockToConsume = 0;
            ContentAddition.AddSkillDef(skill);
            return skill;
        }

        /// <summary>
        /// Attaches icons to the definitions already built by CreateSkillDefs. Most use SetIcon's
        /// naming scheme. The two railgun icons come directly from RailgunAssets and are skipped
        /// silently when absent.
        /// </summary>
        private static void AssignIcons() {
            SetIcon(PrimaryPiercerSkillDef, "PiercerPrimary");
            SetIcon(SecondaryPiercerChargeSkillDef, "PiercerCharge");
            SetIcon(SecondaryCoinSkillDef, "CoinToss");

            SetIcon(PrimaryShotgunSkillDef, "ShotgunPrimary");
            SetIcon(SecondaryShotgunBombSkillDef, "CoreEject");
            SetIcon(SecondaryShotgunPumpSkillDef, "Pump");

            SetIcon(PrimaryNailgunSkillDef, "NailgunPrimary");
            SetIcon(SecondaryNailgunMagnetSkillDef, "Magnet");

            SetIcon(PrimaryNailgunOverheatSkillDef, "NailgunOverheatPrimary");
            SetIcon(SecondaryNailgunHeatsinkSkillDef, "Heatsink");

            SetIcon(PrimarySawbladeSkillDef, "SawbladePrimary");
            SetIcon(SecondarySuperSawSkillDef, "SuperSaw");

            SetIcon(PrimaryRailcannonSkillDef, "RailcannonPrimary");
            SetIcon(SecondaryRailcannonZoomSkillDef, "RailcannonZoom");

            SetIcon(PrimaryRocketSkillDef, "RocketPrimary");
            SetIcon(SecondaryRocketFreezeSkillDef, "RocketFreeze");
            SetIcon(SecondaryRocketCannonballSkillDef, "RocketCannonball");

            // Unity's object truthiness is false for a missing or destroyed sprite. In that case
            // the railgun definitions keep the null icon from CreateInstance, and no warning is
            // logged.
            if (RailgunAssets.PrimaryIcon) {
                PrimaryRailgunSkillDef.icon = RailgunAssets.PrimaryIcon;
            }
            if (RailgunAssets.ScopeIcon) {
                SecondaryRailgunScopeSkillDef.icon = RailgunAssets.ScopeIcon;
            }

            // Loads "skill_Dash" and "skill_Feedbacker" for the slots that stay fixed across
            // weapons.
            SetIcon(UtilityDashSkillDef, "Dash");
            SetIcon(SpecialFeedbackerSkillDef, "Feedbacker");
        }

        /// <summary>
        /// Loads a sprite named "skill_" plus the given name; for example, "CoreEject" loads
        /// "skill_CoreEject". It assigns the sprite only when both the definition and the sprite
        /// exist.
        /// </summary>
        private static void SetIcon(SkillDef skill, string name) {
            Sprite icon = ModAssets.LoadAsset<Sprite>("skill_" + name);
            // The checks use Unity's object truthiness. A null definition produces no change and
            // no log. A definition whose sprite is missing keeps its current icon.
            if (skill && icon) {
                skill.icon = icon;
            } else if (skill) {
                // The warning names the exact asset key that failed to load. This makes a misnamed
                // sprite in the bundle easy to trace.
                Debug.LogWarning("[UltrakillV1] Missing skill icon skill_" + name);
            }
        }

        /// <summary>
        /// Configures the V1 body prefab. It gives the Body state machine V1MainState as its main
        /// state and fills the four skill slots with the revolver loadout.
        /// Prefabs.V1CharacterBodyPrefab must already exist, because its components are read here.
        /// </summary>
        private static void AssignSkillsToBody() {
            // Without a SkillLocator there are no slots to fill. The method then returns before
            // changing the Body state machine as well.
            SkillLocator locator = Prefabs.V1CharacterBodyPrefab.GetComponent<SkillLocator>();
            if (locator == null) {
                return;
            }

            // The Body state machine is found by its custom name "Body". If none exists, the main
            // state is left as it is and slot assignment still goes ahead.
            EntityStateMachine body = EntityStateMachine.FindByCustomName(Prefabs.V1CharacterBodyPrefab, "Body");
            if (body != null) {
                body.mainStateType = new SerializableEntityStateType(typeof(V1MainState));
            }

            // This is the starting loadout: piercer primary, coin secondary, dash and Feedbacker.
            // Each call wraps its definition in a new family, so changing a slot here also changes
            // what the character shows before any weapon swap.
            AssignSkill(locator.primary, PrimaryPiercerSkillDef);
            AssignSkill(locator.secondary, SecondaryCoinSkillDef);
            AssignSkill(locator.utility, UtilityDashSkillDef);
            AssignSkill(locator.special, SpecialFeedbackerSkillDef);
        }

        /// <summary>
        /// Maps a weapon type to its primary and secondary definitions. Every branch assigns both
        /// out values, and they are null if called before Init. Several types share definitions;
        /// for example, Shotgun and ShotgunPump both return PrimaryShotgunSkillDef.
        /// </summary>
        public static void GetWeaponSkills(WeaponType weapon, out SkillDef primary, out SkillDef secondary) {
            switch (weapon) {
                case WeaponType.Shotgun:
                    primary = PrimaryShotgunSkillDef;
                    secondary = SecondaryShotgunBombSkillDef;
                    break;
                case WeaponType.ShotgunPump:
                    primary = PrimaryShotgunSkillDef;
                    secondary = SecondaryShotgunPumpSkillDef;
                    break;
                case WeaponType.Nailgun:
                    primary = PrimaryNailgunSkillDef;
                    secondary = SecondaryNailgunMagnetSkillDef;
                    break;
                case WeaponType.NailgunOverheat:
                    primary = PrimaryNailgunOverheatSkillDef;
                    secondary = SecondaryNailgunHeatsinkSkillDef;
                    break;
                // SawbladeAttractor reuses the nailgun magnet secondary instead of a
                // sawblade-specific one. Changes to SecondaryNailgunMagnetSkillDef therefore
                // affect both weapon types.
                case WeaponType.SawbladeAttractor:
                    primary = PrimarySawbladeSkillDef;
                    secondary = SecondaryNailgunMagnetSkillDef;
                    break;
                case WeaponType.SawbladeOverheat:
                    primary = PrimarySawbladeSkillDef;
                    secondary = SecondarySuperSawSkillDef;
                    break;
                case WeaponType.RailcannonElectric:
                    primary = PrimaryRailcannonSkillDef;
                    secondary = SecondaryRailcannonZoomSkillDef;
                    break;
                case WeaponType.Railgun:
                    primary = PrimaryRailgunSkillDef;
                    secondary = SecondaryRailgunScopeSkillDef;
                    break;
                case WeaponType.RocketFreeze:
                    primary = PrimaryRocketSkillDef;
                    secondary = SecondaryRocketFreezeSkillDef;
                    break;
                case WeaponType.RocketCannonball:
                    primary = PrimaryRocketSkillDef;
                    secondary = SecondaryRocketCannonballSkillDef;
                    break;
                case WeaponType.RevolverPiercer:
                    primary = PrimaryPiercerSkillDef;
                    secondary = SecondaryPiercerChargeSkillDef;
                    break;
                // Any weapon type without its own case, including values added to WeaponType
                // later, falls back to the piercer primary with the coin secondary.
                default:
                    primary = PrimaryPiercerSkillDef;
                    secondary = SecondaryCoinSkillDef;
                    break;
            }
        }

        /// <summary>
        /// Wraps one definition in a new single-variant SkillFamily, places it in the slot, and
        /// registers the family. A null slot or null definition makes it return without creating
        /// anything.
        /// </summary>
        private static void AssignSkill(GenericSkill slot, SkillDef skillDef) {
            if (slot == null || skillDef == null) {
                return;
            }
            // A new family is created on every call. Calling this twice for the same slot leaves
            // the first family registered but no longer referenced by the slot.
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // The family name is the skill name with "Family" appended; for example, "V1_Dash"
            // gives "V1_DashFamily".
            family.name = skillDef.skillName + "Family";
            family.variants = new SkillFamily.Variant[] {
                new SkillFamily.Variant {
                    // The single variant also gets a viewables node keyed by the skill's name
                    // token, with no parent and not marked as a folder.
                    skillDef = skillDef,
                    viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
                }
            };
            // The family is written straight into the slot's backing field on the prefab, so every
            // body spawned from it starts with this family.
            slot._skillFamily = family;
            // Registering the family lets the game's skill catalog include it alongside the
            // definitions added in CreateSkillDefs.
            ContentAddition.AddSkillFamily(family);
        }
    }
}
