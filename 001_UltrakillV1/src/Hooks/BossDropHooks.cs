using System.Collections.Generic;
using System.Linq;
using R2API.Networking;
using RoR2;
using RoR2.Networking;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Hooks;

public static class BossDropHooks
{
    public static void Init()
    {
        On.RoR2.BossGroup.DropRewards += BossGroup_DropRewards;
        On.RoR2.Inventory.GiveItem_ItemIndex_int += Inventory_GiveItem;
        On.RoR2.GenericPickupController.BodyHasPickupPermission += GenericPickupController_BodyHasPickupPermission;
        // Pending is static, so it is emptied at each run start to keep weapons from an earlier
        // run off the exclusion list.
        Run.onRunStartGlobal += _ => Pending.Clear();
    }

    // Weapons that have been dropped as pickups but not yet given to anyone.
    // Keeps the same weapon from being dropped twice while one is still out.
    private static readonly HashSet<V1WeaponManager.WeaponType> Pending = new HashSet<V1WeaponManager.WeaponType>();

    private static IEnumerable<V1WeaponManager> V1Players()
    {
        foreach (var pcmc in PlayerCharacterMasterController.instances)
        {
            var body = pcmc && pcmc.master ? pcmc.master.GetBody() : null;
            var weaponManager = body ? body.GetComponent<V1WeaponManager>() : null;
            if (weaponManager)
            {
                yield return weaponManager;
            }
        }
    }

    // Weapon pickups can only be taken by bodies that carry a weapon manager.
    private static bool GenericPickupController_BodyHasPickupPermission(On.RoR2.GenericPickupController.orig_BodyHasPickupPermission orig, CharacterBody body, UniquePickup pickupState)
    {
        // A refusal by the game is never overridden; this hook can only narrow permission.
        if (!orig(body, pickupState))
        {
            return false;
        }
        var pickup = PickupCatalog.GetPickupDef(pickupState.pickupIndex);
        // Pickups that aren't weapon items, or have no definition, keep the game's own permission
        // result.
        return pickup == null || pickup.itemIndex == ItemIndex.None
            || !ModItems.TryGetWeapon(pickup.itemIndex, out _)
            || (body && body.GetComponent<V1WeaponManager>());
    }

    // Once a weapon item is given, it is no longer pending and gets unlocked.
    private static void Inventory_GiveItem(On.RoR2.Inventory.orig_GiveItem_ItemIndex_int orig, Inventory self, ItemIndex itemIndex, int count)
    {
        orig(self, itemIndex, count);
        if (count <= 0 || !ModItems.TryGetWeapon(itemIndex, out var weapon))
        {
            return;
        }
        // Any grant of the item clears the pending mark, whoever receives it, so a new copy can
        // drop at the next boss.
        Pending.Remove(weapon);
        var master = self.GetComponent<CharacterMaster>();
        // The unlock is applied only when the receiving master currently has a body with a weapon
        // manager.
        var weaponManager = master && master.GetBody() ? master.GetBody().GetComponent<V1WeaponManager>() : null;
        if (weaponManager)
        {
            weaponManager.UnlockWeapon(weapon, true);
        }
    }

    private static void BossGroup_DropRewards(On.RoR2.BossGroup.orig_DropRewards orig, BossGroup self)
    {
        orig(self);
        // Materialized once because the list is walked twice and players[0] supplies the fallback
        // drop position.
        var players = V1Players().ToList();
        if (players.Count == 0)
        {
            return;
        }
        // Rolled after the vanilla drops so this is pure bonus loot; missing the
        // roll leaves the boss rewards untouched.
        if (UnityEngine.Random.value > ModConfig.BossWeaponDropChance.Value)
        {
            return;
        }
        // Each player gets one random weapon they haven't unlocked, skipping
        // ones already in flight or already picked for another player.
        var drops = new List<V1WeaponManager.WeaponType>();
        foreach (var player in players)
        {
            var wanted = ModItems.DroppableWeapons
                .Where(weapon => !Pending.Contains(weapon) && !drops.Contains(weapon) && !player.IsWeaponUnlocked(weapon))
                .ToList();
            if (wanted.Count > 0)
            {
                drops.Add(wanted[UnityEngine.Random.Range(0, wanted.Count)]);
            }
        }
        if (drops.Count == 0)
        {
            return;
        }
        // Without a drop position the batch spawns two units above the first weapon-manager
        // player.
        var dropPosition = self.dropPosition ? self.dropPosition.position : players[0].transform.position + Vector3.up * 2f;
        // Spreads the drops evenly around a circle: with three weapons each droplet's launch
        // direction is turned 120 degrees from the last.
        var rotation = Quaternion.AngleAxis(360f / drops.Count, Vector3.up);
        // One random heading is shared by the whole batch, so only the starting angle varies
        // between boss kills.
        var velocity = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * (Vector3.up * 40f + Vector3.forward * 5f);
        foreach (var weapon in drops)
        {
            var itemDef = ModItems.ItemFor(weapon);
            var pickupIndex = itemDef ? PickupCatalog.FindPickupIndex(itemDef.itemIndex) : PickupIndex.none;
            if (pickupIndex == PickupIndex.none)
            {
                continue;
            }
            PickupDropletController.CreatePickupDroplet(pickupIndex, dropPosition, velocity);
            velocity = rotation * velocity;
            // A weapon is marked pending only once its droplet exists, so a weapon without a
            // pickup index can be rolled again by a later boss.
            Pending.Add(weapon);
        }
        EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/LevelUpEffect"), new EffectData
        {
            origin = dropPosition,
            scale = 2f
        }, true);
    }
}
