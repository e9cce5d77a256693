/*
 * Tracks which weapon a V1 body holds, which weapons are unlocked (by inventory items or a config
 * switch), and the recharging core and piercer banks. On the authoritative body, Update recharges
 * those banks and reads the cycle key, number keys and mouse wheel, all of which end in
 * SelectWeapon. SelectWeapon records the previous weapon, swaps the primary/secondary skill
 * overrides, resets pump and core state, locks the gun for the equip time and raises
 * OnWeaponChanged. LateUpdate then copies the current weapon's bank into the secondary skill's
 * stock so the vanilla HUD shows it. Non-authoritative copies follow the owner through
 * SetRemoteWeapon.
 */
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Lives on the same GameObject as the CharacterBody and reads sibling components (coins,
    /// nailgun, rocket launcher, railgun) through GetComponent.
    /// </summary>
    public class V1WeaponManager : MonoBehaviour
    {
        /// <summary>
        /// Selection order comes from Slots, not from this declaration order. A member left out of
        /// Slots can never be reached by keys, wheel or EnsureSelectableWeapon, although
        /// UnlockAllWeapons still unlocks every member.
        /// </summary>
        public enum WeaponType
        {
            RevolverPiercer,
            RevolverMarksman,
            Shotgun,
            Nailgun,
            ShotgunPump,
            NailgunOverheat,
            RailcannonElectric,
            SawbladeAttractor,
            SawbladeOverheat,
            RocketFreeze,
            RocketCannonball,
            Railgun,
        }

        /// <summary>
        /// Starts on a weapon that is in the starting unlocked list.
        /// </summary>
        public WeaponType CurrentWeapon = WeaponType.RevolverMarksman;

        /// <summary>
        /// Used for the chat announcement when a weapon is acquired.
        /// </summary>
        public static string DisplayName(WeaponType weapon)
        {
            switch (weapon)
            {
                case WeaponType.RevolverPiercer:
                    return "PIERCER REVOLVER";
                case WeaponType.RevolverMarksman:
                    return "MARKSMAN REVOLVER";
                case WeaponType.Shotgun:
                    return "CORE EJECT SHOTGUN";
                case WeaponType.ShotgunPump:
                    return "PUMP CHARGE SHOTGUN";
                case WeaponType.NailgunOverheat:
                    return "OVERHEAT NAILGUN";
                case WeaponType.RailcannonElectric:
                    return "ELECTRIC RAILCANNON";
                case WeaponType.SawbladeAttractor:
                    return "ATTRACTOR SAWBLADE LAUNCHER";
                case WeaponType.SawbladeOverheat:
                    return "OVERHEAT SAWBLADE LAUNCHER";
                case WeaponType.RocketFreeze:
                    return "FREEZEFRAME ROCKET LAUNCHER";
                case WeaponType.RocketCannonball:
                    return "S.R.S. CANNON ROCKET LAUNCHER";
                case WeaponType.Railgun:
                    return "RAILGUN";
                default:
                    // Nailgun has no case of its own, so it lands here along with any value not
                    // listed.
                    return "ATTRACTOR NAILGUN";
            }
        }

        /// <summary>Starting loadout: the two revolver modes. Every other weapon is
        /// unlocked by its inventory item.</summary>
        private readonly System.Collections.Generic.List<WeaponType> _unlockedWeapons =
            new System.Collections.Generic.List<WeaponType> { WeaponType.RevolverPiercer, WeaponType.RevolverMarksman };

        /// <summary>Number keys 1-5 cycle each entry's variants in order.</summary>
        private static readonly WeaponType[][] Slots =
        {
            new[] { WeaponType.RevolverPiercer, WeaponType.RevolverMarksman },
            new[] { WeaponType.Shotgun, WeaponType.ShotgunPump },
            new[] { WeaponType.Nailgun, WeaponType.NailgunOverheat, WeaponType.SawbladeAttractor, WeaponType.SawbladeOverheat },
            new[] { WeaponType.RailcannonElectric, WeaponType.Railgun },
            new[] { WeaponType.RocketFreeze, WeaponType.RocketCannonball },
        };

        /// <summary>
        /// Ready once at least one whole charge is banked; Update can fill the bank up to
        /// PiercerCapacity.
        /// </summary>
        public bool PiercerBeamReady => PiercerBeamCharge >= 1f;
        public int PiercerCapacity => 1 + BonusCharges;

        /// <summary>The punch recovers after a quarter of a second.</summary>
        public bool CanPunch => Time.time - LastPunchTime >= 0.25f;

        /// <summary>True once the equip pull-out has finished.</summary>
        public bool IsGunReady => Time.time >= GunReadyTime;
        /// <summary>
        /// Starts with one full charge.
        /// </summary>
        public float PiercerBeamCharge = 1f;
        public float PiercerCharge;
        /// <summary>
        /// Raised with the new weapon by both SelectWeapon and SetRemoteWeapon.
        /// </summary>
        public event System.Action<WeaponType> OnWeaponChanged;

        /// <summary>
        /// The -10 start values make time checks pass from the first frame: at Time.time 0, 0 -
        /// (-10) = 10 exceeds the 0.5 s core gap and the 0.25 s punch gap.
        /// </summary>
        public float LastCoreTime = -10f;
        public float LastShotgunShot = -10f;
        public float LastPunchTime = -10f;

        /// <summary>A full core is banked and the last eject was more than half a
        /// second ago.</summary>
        public bool CanEjectCore => CoreCharges >= 1f && Time.time - LastCoreTime > 0.5f;

        /// <summary>Extra capacity from the secondary skill's
        /// <see cref="GenericSkill.bonusStockFromBody"/>.</summary>
        public int BonusCharges =>
            Body && Body.skillLocator && Body.skillLocator.secondary
                ? Body.skillLocator.secondary.bonusStockFromBody
                : 0;

        /// <summary>Capacities grow with <see cref="BonusCharges"/>.</summary>
        public int CoreCapacity => 1 + BonusCharges;
        /// <summary>
        /// With one bonus stock this gives 4 pumps; Overcharge counts the pumps beyond 3.
        /// </summary>
        public int MaxPumps => 3 + BonusCharges;

        /// <summary>
        /// Assigned in Awake and may be null, so every use checks it first.
        /// </summary>
        public CharacterBody Body;

        public float CoreCharge = 0f;
        /// <summary>
        /// SelectWeapon sets this to now plus EquipReadyTime, and LockGun can push it later.
        /// </summary>
        public float GunReadyTime = 0f;
        public int ShotgunPumps = 0;
        public float CoresResetTime = 0f;
        /// <summary>
        /// A float bank that recharges one charge per CoreCooldown × cooldownScale seconds, capped
        /// at CoreCapacity.
        /// </summary>
        public float CoreCharges = 1f; // 1 charge starts full
        /// <summary>Pumps beyond the base three.</summary>
        public int Overcharge => Mathf.Max(0, ShotgunPumps - 3);

        /// <summary>Seconds to recharge one piercer beam charge.</summary>
        public const float PiercerRechargeSeconds = 2.5f;
        public const float EquipReadyTime = 0.4379f;

        /// <summary>Keeps the gun from being ready for at least the given time.</summary>
        public void LockGun(float seconds)
        {
            // Max keeps a shorter lock from cutting an existing one short: ready at 10.4, now 10,
            // LockGun(0.2) gives max(10.4, 10.2) = 10.4.
            GunReadyTime = Mathf.Max(GunReadyTime, Time.time + seconds);
        }
        public const float CoreCooldown = 1f; // seconds between core ejects

        /// <summary>
        /// The flag is needed because the enum's default value is a real weapon, so _lastWeapon
        /// alone cannot say whether a previous weapon exists.
        /// </summary>
        private WeaponType _lastWeapon;
        private bool _hasLastWeapon;

        // Loadout skill overrides bridging the V1 bullets and punch into RoR2's
        // slot system; each is owned by this manager and replaced on every switch.
        private RoR2.Skills.SkillDef _primaryOverride;
        /// <summary>
        /// Tracks the override currently set, so ReplaceOverride can unset exactly that SkillDef.
        /// </summary>
        private RoR2.Skills.SkillDef _secondaryOverride;

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so the HUD shows banks already
        /// recharged this frame. It rewrites the stock every frame, replacing whatever the skill
        /// system did with it.
        /// </summary>
        private void LateUpdate()
        {
            if (Body && Body.hasEffectiveAuthority)
                SyncSecondaryStock();
        }

        /// <summary>HUD: the secondary stock reads as the current weapon's charge
        /// bank. Vanilla's smooth-fill display always meters rechargeStopwatch back
        /// from the stock count, so every bank value is derived the same way.</summary>
        private void SyncSecondaryStock()
        {
            RoR2.GenericSkill secondary = Body.skillLocator ? Body.skillLocator.secondary : null;
            if (!secondary)
                return;

            // Measured in whole charges; the fractional part becomes the partial fill on the HUD.
            float bank;
            switch (CurrentWeapon)
            {
                case WeaponType.RevolverMarksman:
                    var coin = GetComponent<V1CoinCharges>();
                    if (!coin)
                        return;
                    bank = coin.Charges;
                    break;
                case WeaponType.Shotgun:
                    bank = CoreCharges;
                    break;
                case WeaponType.RevolverPiercer:
                    bank = PiercerBeamCharge;
                    break;
                case WeaponType.Nailgun:
                case WeaponType.NailgunOverheat:
                case WeaponType.SawbladeAttractor:
                case WeaponType.SawbladeOverheat:
                    var nailgun = GetComponent<V1Nailgun>();
                    if (!nailgun)
                        return;
                    // The nailgun component keeps three banks: overheat heat sinks, saw heat
                    // sinks, and the magnet charge shared by the plain nailgun and the attractor
                    // saw.
                    bank = CurrentWeapon == WeaponType.NailgunOverheat ? nailgun.HeatSinks
                        : CurrentWeapon == WeaponType.SawbladeOverheat ? nailgun.SawHeatSinks
                        : nailgun.MagnetCharge;
                    break;
                case WeaponType.RocketFreeze:
                case WeaponType.RocketCannonball:
                    var launcher = GetComponent<V1RocketLauncher>();
                    if (!launcher)
                        return;
                    // FreezeTime is divided by 5, so 5 units read as one full charge; FreezeTime
                    // 2.5 shows as a half-filled bank.
                    bank = CurrentWeapon == WeaponType.RocketFreeze ? launcher.FreezeTime / 5f
                        : launcher.CannonballCharge;
                    break;
                case WeaponType.Railgun:
                    var railgun = GetComponent<V1Railgun>();
                    if (!railgun)
                        return;
                    // During a reload the 0.999 factor keeps the bank under 1. At progress 1.0 the
                    // bank is 0.999, stock floors to 0, and the bar shows nearly full until Stock
                    // takes over.
                    bank = railgun.Reloading ? railgun.ReloadProgress * 0.999f : railgun.Stock;
                    break;
                // ShotgunPump and RailcannonElectric reach here, and the secondary stock is left
                // untouched.
                default:
                    // Shotgun pump / railcannon keep their own fractional displays.
                    return;
            }

            // The +0.0001 absorbs float error, so 0.99999 floors to 1 rather than 0; the clamp
            // keeps the stock within 0..maxStock.
            int filled = Mathf.Clamp(Mathf.FloorToInt(bank + 0.0001f), 0, secondary.maxStock);
            secondary.stock = filled;
            // The fractional part becomes elapsed recharge time. For bank 1.4 with a 5 s interval:
            // stock 1, stopwatch 2.0 s, drawn as 40% toward the next stock. A full bank shows no
            // partial fill.
            secondary.rechargeStopwatch = filled >= secondary.maxStock
                ? 0f
                : (bank - filled) * secondary.finalRechargeInterval;
        }

        private void Awake()
        {
            Body = GetComponent<CharacterBody>();

            // Gate weapons by real inventory ownership
            if (Body)
            {
                // Re-checks unlocks whenever the inventory changes; OnDestroy removes this
                // handler.
                Body.onInventoryChanged += CheckInventoryUnlocks;
            }
        }

        private void OnDestroy()
        {
            if (Body)
                Body.onInventoryChanged -= CheckInventoryUnlocks;
        }

        private void Update()
        {
            // Only the owning client recharges banks and reads input; other copies get their
            // weapon through SetRemoteWeapon.
            if (!Body || !Body.hasEffectiveAuthority)
                return;

            RoR2.GenericSkill secondary = Body.skillLocator ? Body.skillLocator.secondary : null;
            // The 0.05 floor keeps the division finite: a scale of 0 becomes 0.05, so a core
            // refills in 0.05 s. A scale of 0.5 halves each recharge time.
            float cooldownScale = secondary ? Mathf.Max(0.05f, secondary.cooldownScale) : 1f;
            // Recharging happens before the shop check, so banks keep filling while the terminal
            // is open.
            CoreCharges = Mathf.Min(CoreCapacity, CoreCharges + Time.deltaTime / (CoreCooldown * cooldownScale));
            PiercerBeamCharge = Mathf.Min(PiercerCapacity, PiercerBeamCharge + Time.deltaTime / (PiercerRechargeSeconds * cooldownScale));

            // Not while shopping — the terminal's overlay is up and every number key
            // belongs to it.
            if (V1WeaponTerminal.IsShopping(Body))
                return;

            if (UnityEngine.Input.GetKeyDown(ModConfig.WeaponCycleKey.Value))
            {
                SelectLastWeapon();
            }

            // Keys 1–5 map to Slots indexes 0–4.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha1)) SelectSlot(0);
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha2)) SelectSlot(1);
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha3)) SelectSlot(2);
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha4)) SelectSlot(3);
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha5)) SelectSlot(4);

            // The wheel is ignored while the game is paused.
            if (ModConfig.ScrollWheelWeapons.Value && !RoR2.PauseManager.isPaused)
            {
                float scroll = UnityEngine.Input.mouseScrollDelta.y;
                if (ModConfig.InvertScrollWheel.Value) scroll = -scroll;

                // Any delta past 0.01 moves exactly one weapon per frame, whatever its size.
                if (scroll > 0.01f)
                    SelectNextWeapon(1);
                else if (scroll < -0.01f)
                    SelectNextWeapon(-1);
            }
        }

        /// <summary>Each slot cycles among its eligible variants. From a weapon that
        /// is no longer eligible the scan still resumes just after it within that
        /// slot's own list — so removing an item never jumps weapon families.</summary>
        public void SelectSlot(int slot)
        {
            // slot must be 0–4, because Slots is indexed directly.
            var entry = Slots[slot];
            int current = System.Array.IndexOf(entry, CurrentWeapon);
            // Example: in the nailgun slot with SawbladeAttractor (index 2) held, the scan tries
            // SawbladeOverheat, Nailgun, NailgunOverheat, then SawbladeAttractor. If the held
            // weapon belongs to another slot, the scan starts at index 0.
            int start = current >= 0 ? current + 1 : 0;

            for (int i = 0; i < entry.Length; i++)
            {
                WeaponType candidate = entry[(start + i) % entry.Length];
                // Skipping the current weapon means pressing a slot key does nothing when the held
                // variant is that slot's only eligible one.
                if (candidate != CurrentWeapon && IsWeaponSelectable(candidate))
                {
                    SelectWeapon(candidate);
                    return;
                }
            }
        }

        /// <summary>Mouse wheel: step to the previous/next weapon in slot order,
        /// skipping locked and item-filtered ones.</summary>
        public void SelectNextWeapon(int direction)
        {
            var eligible = new System.Collections.Generic.List<WeaponType>();
            foreach (var entry in Slots)
                foreach (var weapon in entry)
                    if (IsWeaponSelectable(weapon))
                        eligible.Add(weapon);
            // With one or no eligible weapons there is nothing to step to.
            if (eligible.Count < 2)
                return;

            int current = eligible.IndexOf(CurrentWeapon);
            // The double modulo wraps negative steps: with 4 eligible, current 0 and direction -1
            // gives ((-1 % 4) + 4) % 4 = 3. If the held weapon is not eligible (index -1), the
            // target is index 0.
            int target = ((current < 0 ? 0 : current + direction) % eligible.Count + eligible.Count) % eligible.Count;
            SelectWeapon(eligible[target]);
        }

        public void SelectLastWeapon()
        {
            // SelectWeapon stores the weapon being left, so repeated presses toggle between two
            // weapons.
            if (!_hasLastWeapon || !IsWeaponSelectable(_lastWeapon)) return;

            SelectWeapon(_lastWeapon);
        }

        public bool IsWeaponUnlocked(WeaponType weapon)
        {
            return _unlockedWeapons.Contains(weapon);
        }

        /// <summary>Unlocked and equipped in the master's loadout.</summary>
        public bool IsWeaponSelectable(WeaponType weapon)
        {
            // Selectable means unlocked and also equipped in the master's loadout; a missing body
            // passes a null master to the loadout check.
            return IsWeaponUnlocked(weapon)
                && V1Loadout.IsEquipped(Body ? Body.master : null, weapon);
        }

        /// <summary>At least one unlocked, eligible weapon exists.</summary>
        public bool HasSelectableWeapon()
        {
            // Only unlocked weapons can qualify, so scanning the unlocked list is enough.
            foreach (WeaponType weapon in _unlockedWeapons)
                if (IsWeaponSelectable(weapon))
                    return true;
            return false;
        }

        /// <summary>If the current weapon just became ineligible, rotate to the first
        /// eligible one.</summary>
        public void EnsureSelectableWeapon()
        {
            // Falls back to the first eligible weapon in Slots order. If none is eligible, the
            // current weapon is kept.
            if (IsWeaponSelectable(CurrentWeapon))
                return;

            foreach (WeaponType[] entry in Slots)
                foreach (WeaponType weapon in entry)
                {
                    if (IsWeaponSelectable(weapon))
                    {
                        SelectWeapon(weapon);
                        return;
                    }
                }
        }

        public void UnlockWeapon(WeaponType weapon, bool announce = false)
        {
            // Repeat unlocks do nothing, so a weapon is announced at most once per component.
            if (!_unlockedWeapons.Contains(weapon))
            {
                _unlockedWeapons.Add(weapon);
                if (announce)
                {
                    // Only the authoritative player body auto-equips and announces, and it equips
                    // only a weapon its loadout carries. Other copies just record the unlock.
                    if (Body && Body.hasEffectiveAuthority && Body.isPlayerControlled && IsWeaponSelectable(weapon))
                        SelectWeapon(weapon);
                    if (Body && Body.hasEffectiveAuthority && Body.isPlayerControlled)
                        Chat.AddMessage($"<color=#E5C962>V1 ARSENAL ACQUIRED:</color> <color=#00C0FF>{DisplayName(weapon)}</color>!");
                }
            }
        }

        /// <summary>
        /// Stays false while Start runs its first inventory check, so weapons held at spawn unlock
        /// without announcement.
        /// </summary>
        private bool _started;

        private void Start()
        {
            // Unlocks are resolved before the skill overrides are applied; only the authoritative
            // body is then moved off an ineligible weapon.
            CheckInventoryUnlocks();
            ApplyCurrentWeaponSkills();
            if (Body && Body.hasEffectiveAuthority)
                EnsureSelectableWeapon();
            _started = true;
        }

        public void CheckInventoryUnlocks()
        {
            // The config path unlocks every enum member silently and skips the item checks.
            if (ModConfig.UnlockAllWeapons.Value)
            {
                foreach (WeaponType weapon in System.Enum.GetValues(typeof(WeaponType)))
                {
                    UnlockWeapon(weapon);
                }
                return;
            }

            // Unlock each weapon whose item is held; announce only once the body
            // has started.
            if (Body && Body.inventory)
            {
                foreach (WeaponType weapon in ModItems.UnlockableWeapons)
                {
                    ItemDef item = ModItems.ItemFor(weapon);
                    // Unlocks are only ever added here; losing the item later leaves the weapon
                    // unlocked.
                    if (item && Body.inventory.GetItemCountEffective(item) > 0)
                        UnlockWeapon(weapon, announce: _started);
                }
            }
        }

        /// <summary>Points the primary/secondary slots at the loadout skills for the
        /// current weapon (bullet + weapon-bank display).</summary>
        private void ApplyCurrentWeaponSkills()
        {
            if (!Body || !Body.skillLocator)
                return;

            RoR2.SkillLocator locator = Body.skillLocator;
            // Looks up the bullet skill and bank-display skill for the weapon; either may come
            // back null, and ReplaceOverride handles that.
            Skills.GetWeaponSkills(CurrentWeapon, out var primary, out var secondary);
            ReplaceOverride(locator.primary, ref _primaryOverride, primary);
            ReplaceOverride(locator.secondary, ref _secondaryOverride, secondary);
        }

        private void ReplaceOverride(RoR2.GenericSkill slot, ref RoR2.Skills.SkillDef current, RoR2.Skills.SkillDef next)
        {
            // No slot, or no change, means nothing is done, and the tracked override is left as it
            // was.
            if (!slot || current == next)
                return;

            // The old override is removed before the new one is set, both with this component as
            // source and at Contextual priority, so only one override from this manager is active
            // on each slot.
            if (current)
                slot.UnsetSkillOverride(this, current, RoR2.GenericSkill.SkillOverridePriority.Contextual);
            if (next)
                slot.SetSkillOverride(this, next, RoR2.GenericSkill.SkillOverridePriority.Contextual);
            // Written back through ref, so the field always names the override actually set.
            current = next;
        }

        /// <summary>Mirrors another player's weapon choice from netcode.</summary>
        public void SetRemoteWeapon(WeaponType weapon)
        {
            // The authoritative body owns its own choice, so netcode echoes are ignored. Skill
            // overrides are not reapplied on this path.
            if ((Body && Body.hasEffectiveAuthority) || CurrentWeapon == weapon)
                return;

            CurrentWeapon = weapon;
            OnWeaponChanged?.Invoke(weapon);
        }

        public void SelectWeapon(WeaponType weapon)
        {
            // Only unlock status is checked here; the callers in this class check loadout
            // eligibility before calling.
            if (!IsWeaponUnlocked(weapon) || CurrentWeapon == weapon)
                return;

            // Recorded before the switch so SelectLastWeapon can return here.
            _lastWeapon = CurrentWeapon;
            _hasLastWeapon = true;
            CurrentWeapon = weapon;
            ApplyCurrentWeaponSkills();
            ShotgunPumps = 0;
            CoreCharge = 0f;
            // A plain assignment, so unlike LockGun it replaces any earlier ready time.
            GunReadyTime = Time.time + EquipReadyTime;
            CoresResetTime = 0f;

            // An attack still running on the "Weapon" state machine is cut back to its main state,
            // so it does not carry over into the new weapon.
            var machine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            if (machine && !(machine.state is EntityStates.Idle))
                machine.SetNextStateToMain();

            ModSounds.Play(ModSounds.WeaponSwap, gameObject, 1f, 1f);
            // Raised last, once the skills, resets and equip lock are all in place.
            OnWeaponChanged?.Invoke(CurrentWeapon);
        }
    }
}
