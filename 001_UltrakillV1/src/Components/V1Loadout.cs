/*
 * Keeps, per character master, the set of weapons taken off the body, and turns a terminal
 * variant's two weapons into one four-way carry status. GetStatus reads that set together with
 * what the weapon manager has unlocked. Cycle steps the status forward or back, and Apply writes
 * both weapons at once, checks that the body still has a weapon it can select, and rolls the write
 * back if it does not. The set is shared static state that is emptied at the start of every run.
 */
using System.Collections.Generic;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    // Which of a character's weapons are actually carried.
    public static class V1Loadout
    {
        // Weapons the terminal has taken off the body, per networked master.
        // Nothing removed means still equipped.
        private static readonly Dictionary<NetworkInstanceId, HashSet<V1WeaponManager.WeaponType>> Unequipped = new Dictionary<NetworkInstanceId, HashSet<V1WeaponManager.WeaponType>>();
        /// <summary>
        /// Alternate and Both only arise when the variant's second weapon exists and is unlocked;
        /// Unequipped also covers a first weapon that is still locked.
        /// </summary>
        public enum Status { Unequipped, Equipped, Alternate, Both }
        public static void Init()
        {
            // Entries are keyed by network id, so clearing at run start keeps ids from an earlier
            // run from affecting masters in the new one.
            Run.onRunStartGlobal += _ => Unequipped.Clear();
        }

        // A missing master counts as carrying every weapon.
        public static bool IsEquipped(CharacterMaster master, V1WeaponManager.WeaponType weapon)
        {
            return !master || !Unequipped.TryGetValue(master.netId, out HashSet<V1WeaponManager.WeaponType> off) || !off.Contains(weapon);
        }
        private static void SetEquipped(CharacterMaster master, V1WeaponManager.WeaponType weapon, bool equipped)
        {
            if (!master)
                return;
            // Sets are created on first write and never removed, so an empty set simply means
            // everything is carried.
            if (!Unequipped.TryGetValue(master.netId, out HashSet<V1WeaponManager.WeaponType> off))
                Unequipped[master.netId] = off = new HashSet<V1WeaponManager.WeaponType>();
            if (equipped)
                off.Remove(weapon);
            else
                off.Add(weapon);
        }

        // Both variants are one weapon with two carry slots.
        public static Status GetStatus(V1WeaponManager weapons, V1TerminalCatalog.Variant variant)
        {
            if (!weapons)
                return Status.Unequipped;
            CharacterMaster master = weapons.Body ? weapons.Body.master : null;
            // A weapon must be both unlocked and not removed to count, so a locked weapon reads as
            // not carried even if nothing removed it.
            bool primary = variant.Weapon.HasValue && weapons.IsWeaponUnlocked(variant.Weapon.Value) && IsEquipped(master, variant.Weapon.Value);
            bool alternate = variant.Alternate.HasValue && weapons.IsWeaponUnlocked(variant.Alternate.Value) && IsEquipped(master, variant.Alternate.Value);
            if (primary && alternate)
                return Status.Both;
            if (alternate)
                return Status.Alternate;
            return primary ? Status.Equipped : Status.Unequipped;
        }

        // Applies the next state and reports whether the body ends up with at
        // least one selectable weapon. Never leaves the body weaponless: the
        // previous state is restored and the caller refuses.
        public static bool Cycle(V1WeaponManager weapons, V1TerminalCatalog.Variant variant, int direction)
        {
            if (!weapons || !variant.Weapon.HasValue)
                return false;
            Status[] states = variant.Alternate.HasValue && weapons.IsWeaponUnlocked(variant.Alternate.Value)
                ? new[] { Status.Equipped, Status.Alternate, Status.Both, Status.Unequipped }
                : new[] { Status.Equipped, Status.Unequipped };
            int index = System.Array.IndexOf(states, GetStatus(weapons, variant));
            if (index < 0)
                index = 0;
            // C# % keeps the sign of the dividend, so Length is added back: from Equipped (0) with
            // direction -1 in the four-state cycle, (-1 % 4 + 4) % 4 = 3 gives Unequipped.
            Status next = states[((index + direction) % states.Length + states.Length) % states.Length];
            return Apply(weapons, variant, next);
        }
        private static bool Apply(V1WeaponManager weapons, V1TerminalCatalog.Variant variant, Status status)
        {
            CharacterMaster master = weapons.Body ? weapons.Body.master : null;
            if (!master)
                return false;
            V1WeaponManager.WeaponType primary = variant.Weapon.Value;
            // In the two-state cycle the status is Equipped or Unequipped, so a variant whose
            // second weapon is still locked has that weapon written as removed.
            bool carryPrimary = status == Status.Equipped || status == Status.Both;
            bool carryAlternate = status == Status.Alternate || status == Status.Both;
            // The raw stored flags are captured instead of GetStatus, so the rollback restores
            // exactly what was stored before.
            bool previousPrimary = IsEquipped(master, primary);
            bool previousAlternate = variant.Alternate.HasValue && IsEquipped(master, variant.Alternate.Value);
            SetEquipped(master, primary, carryPrimary);
            if (variant.Alternate.HasValue)
                SetEquipped(master, variant.Alternate.Value, carryAlternate);
            if (!weapons.HasSelectableWeapon())
            {
                SetEquipped(master, primary, previousPrimary);
                if (variant.Alternate.HasValue)
                    SetEquipped(master, variant.Alternate.Value, previousAlternate);
                return false;
            }
            // Reached only after the check has passed, so it works on the new carry set.
            weapons.EnsureSelectableWeapon();
            return true;
        }
    }
}
