/*
 * Turns the weapon table Infos into RoR2 items at startup and keeps two lookups, weapon to item
 * and item to weapon. Other code queries them to decide what can drop and which weapon an item
 * grants. For each item, Init registers the language tokens and builds a pickup model, a renamed
 * clone carrying an extra invisible cube renderer, then hands the ItemDef to ItemAPI. Every lookup
 * reads tables that stay empty until Init has run. If RailgunAssets has no model yet, the Railgun
 * item simply gets no pickup model.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.Modules
{
    /// <summary>
    /// ULTRAKILL's weapons as RoR2 items, looked up by weapon or by item.
    /// </summary>
    public static class ModItems
    {
        /// <summary>
        /// One row of the item table: Asset names both the bundle prefab and the ItemDef, Token
        /// builds the language keys, and CheatOnly keeps the weapon out of DroppableWeapons.
        /// </summary>
        private class WeaponItemInfo
        {
            public V1WeaponManager.WeaponType Weapon;
            public string Asset;
            public string Token;
            public string Name;
            public string Description;
            public bool CheatOnly;
        }

        /// <summary>
        /// Ten entries, and only the Railgun is marked CheatOnly; items are registered in this
        /// order.
        /// </summary>
        private static readonly WeaponItemInfo[] Infos = new WeaponItemInfo[]
        {
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.Shotgun, Asset = "ShotgunCore", Token = "SHOTGUN_CORE", Name = "Core Eject Shotgun", Description = "Unlocks V1's <style=cIsDamage>Core Eject Shotgun</style>: a pellet burst, and an explosive core to throw." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.ShotgunPump, Asset = "ShotgunPump", Token = "SHOTGUN_PUMP", Name = "Pump Charge Shotgun", Description = "Unlocks V1's <style=cIsDamage>Pump Charge Shotgun</style>: pump it for bigger blasts - but not too much." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.Nailgun, Asset = "NailgunAttractor", Token = "NAILGUN_ATTRACTOR", Name = "Attractor Nailgun", Description = "Unlocks V1's <style=cIsDamage>Attractor Nailgun</style>: a stream of nails, and magnets that gather them." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.NailgunOverheat, Asset = "NailgunOverheat", Token = "NAILGUN_OVERHEAT", Name = "Overheat Nailgun", Description = "Unlocks V1's <style=cIsDamage>Overheat Nailgun</style>: a stream of nails, and heat sinks to dump it all at once." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.SawbladeAttractor, Asset = "SawbladeAttractor", Token = "SAWBLADE_ATTRACTOR", Name = "Attractor Sawblade Launcher", Description = "Unlocks V1's <style=cIsDamage>Attractor Sawblade Launcher</style>: bouncing sawblades, and magnets they orbit." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.SawbladeOverheat, Asset = "SawbladeOverheat", Token = "SAWBLADE_OVERHEAT", Name = "Overheat Sawblade Launcher", Description = "Unlocks V1's <style=cIsDamage>Overheat Sawblade Launcher</style>: bouncing sawblades, and a burning Super Saw." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.RailcannonElectric, Asset = "RailcannonElectric", Token = "RAILCANNON_ELECTRIC", Name = "Electric Railcannon", Description = "Unlocks V1's <style=cIsDamage>Electric Railcannon</style>: one devastating piercing electric beam every 16 seconds." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.Railgun, Asset = "Railgun", Token = "RAILGUN", Name = "Railgun", CheatOnly = true, Description = "Unlocks V1's <style=cIsDamage>Railgun</style>, borrowed from the Railgunner: a piercing sniper round that crits on weak points, and a scope to aim down." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.RocketFreeze, Asset = "RocketFreeze", Token = "ROCKET_FREEZE", Name = "Freezeframe Rocket Launcher", Description = "Unlocks V1's <style=cIsDamage>Freezeframe Rocket Launcher</style>: rockets that explode on direct hits, and can be frozen in mid-air - and ridden." },
            new WeaponItemInfo { Weapon = V1WeaponManager.WeaponType.RocketCannonball, Asset = "RocketCannonball", Token = "ROCKET_CANNONBALL", Name = "S.R.S. Cannon Rocket Launcher", Description = "Unlocks V1's <style=cIsDamage>S.R.S. Cannon Rocket Launcher</style>: rockets, and a charged cannonball to punch, shoot or drop on enemies." }
        };

        /// <summary>
        /// Filled together with ByItem in Init; a weapon listed twice would keep only its last
        /// ItemDef here, while both defs would stay in ByItem.
        /// </summary>
        private static readonly Dictionary<V1WeaponManager.WeaponType, ItemDef> ByWeapon =
            new Dictionary<V1WeaponManager.WeaponType, ItemDef>();

        private static readonly Dictionary<ItemDef, V1WeaponManager.WeaponType> ByItem =
            new Dictionary<ItemDef, V1WeaponManager.WeaponType>();

        /// <summary>Weapons that are left out of the droppable ones.</summary>
        private static readonly HashSet<V1WeaponManager.WeaponType> CheatOnly = new HashSet<V1WeaponManager.WeaponType>();

        /// <summary>
        /// Registers one item per Infos entry, with its name and description tokens and a pickup
        /// model ("pickup_" + Asset in the bundle; the Railgun's is built by RailgunAssets), and
        /// fills the tables. The items have no tier: they only come from boss drops and the terminal.
        /// </summary>
        public static void Init()
        {
            foreach (WeaponItemInfo info in Infos)
            {
                // For the ShotgunCore row this yields the keys ULTRAKILL_V1_ITEM_SHOTGUN_CORE_NAME
                // and ULTRAKILL_V1_ITEM_SHOTGUN_CORE_DESC, the item name V1ItemShotgunCore and the
                // prefab name pickup_ShotgunCore.
                string token = "ULTRAKILL_V1_ITEM_" + info.Token;
                LanguageAPI.Add(token + "_NAME", info.Name);
                LanguageAPI.Add(token + "_DESC", info.Description);

                ItemDef item = ScriptableObject.CreateInstance<ItemDef>();
                item.name = "V1Item" + info.Asset;
                item.nameToken = token + "_NAME";
                // The pickup text and the full description share one token, so picking the item up
                // shows the same sentence as its description.
                item.pickupToken = token + "_DESC";
                item.descriptionToken = token + "_DESC";
                item.deprecatedTier = ItemTier.NoTier;
                GameObject model = info.Weapon == V1WeaponManager.WeaponType.Railgun
                    ? RailgunAssets.PickupModel
                    : ModAssets.LoadBundlePrefab("pickup_" + info.Asset);
                // A missing prefab is not an error: the item is still registered, just without a
                // pickup model.
                if (model) item.pickupModelPrefab = WithPickupVolume(model, info.Asset);
                // A null rule set gives the item no display rules, so nothing is attached to the
                // character's body for it.
                ItemAPI.Add(new CustomItem(item, new ItemDisplayRuleDict(null)));

                ByWeapon[info.Weapon] = item;
                ByItem[item] = info.Weapon;
                if (info.CheatOnly) CheatOnly.Add(info.Weapon);
            }
        }

        /// <summary>
        /// Empty until Init has run; unlike DroppableWeapons, this includes the cheat-only Railgun.
        /// </summary>
        public static IEnumerable<V1WeaponManager.WeaponType> UnlockableWeapons => ByWeapon.Keys;

        /// <summary>Every unlockable weapon that isn't cheat-only.</summary>
        public static IEnumerable<V1WeaponManager.WeaponType> DroppableWeapons => ByWeapon.Keys.Where(w => !CheatOnly.Contains(w));

        public static bool IsCheatOnly(V1WeaponManager.WeaponType weapon) => CheatOnly.Contains(weapon);
        /// <summary>
        /// Returns null for any weapon without an item, such as RevolverPiercer, which Infos never
        /// lists.
        /// </summary>
        public static ItemDef ItemFor(V1WeaponManager.WeaponType weapon) => ByWeapon.TryGetValue(weapon, out ItemDef def) ? def : null;

        /// <summary>
        /// Scans ByItem and compares each ItemDef's itemIndex, because both tables are keyed by
        /// ItemDef rather than by index; the pair.Key check skips defs that Unity reports as
        /// destroyed.
        /// </summary>
        public static bool TryGetWeapon(ItemIndex itemIndex, out V1WeaponManager.WeaponType weapon)
        {
            foreach (KeyValuePair<ItemDef, V1WeaponManager.WeaponType> pair in ByItem)
            {
                if (pair.Key && pair.Key.itemIndex == itemIndex)
                {
                    weapon = pair.Value;
                    return true;
                }
            }
            // Callers must check the return value, because on failure weapon is RevolverPiercer,
            // which no item maps to.
            weapon = V1WeaponManager.WeaponType.RevolverPiercer;
            return false;
        }

        /// <summary>
        /// Edge length of the invisible box added to a pickup model as an extra renderer.
        /// </summary>
        public const float PickupVolumeSize = 1.4f;

        /// <summary>
        /// Clones the source model under the name "V1Pickup" + Asset (for example
        /// V1PickupShotgunCore), so the source model itself is left unchanged. It then parents a
        /// cube without a collider, PickupVolumeSize wide, to the clone, and lists the cube plus
        /// the model's enabled renderers in a PickupDisplayModelInfo.
        /// </summary>
        private static GameObject WithPickupVolume(GameObject model, string name)
        {
            // Passing false keeps the clone from being registered for networking.
            GameObject clone = PrefabAPI.InstantiateClone(model, "V1Pickup" + name, false);

            var rendererInfos = new List<CharacterModel.RendererInfo>();
            GameObject volume = GameObject.CreatePrimitive(PrimitiveType.Cube);
            volume.name = "PickupVolume";
            // DestroyImmediate removes the primitive's collider right away instead of at the end
            // of the frame, leaving the cube with no physical presence.
            Object.DestroyImmediate(volume.GetComponent<Collider>());
            volume.transform.SetParent(clone.transform, false);
            volume.transform.localScale = Vector3.one * PickupVolumeSize;
            MeshRenderer volumeRenderer = volume.GetComponent<MeshRenderer>();
            // With no materials and no shadows the cube draws nothing, yet it is still a renderer
            // whose bounds span PickupVolumeSize.
            volumeRenderer.sharedMaterials = new Material[0];
            volumeRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // ignoreOverlays keeps overlay materials off the empty cube, and its null default
            // material gives it nothing to draw.
            rendererInfos.Add(new CharacterModel.RendererInfo { renderer = volumeRenderer, defaultMaterial = null, ignoreOverlays = true });

            // Inactive children are searched too, but disabled renderers and the cube itself are
            // skipped; each kept renderer records its current shared material as its default.
            foreach (Renderer renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer && renderer != volumeRenderer && renderer.enabled)
                    rendererInfos.Add(new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial });
            }

            // The array lists the cube first, then the model's renderers in hierarchy order.
            var pickupDisplayModelInfo = clone.AddComponent<PickupDisplayModelInfo>();
            pickupDisplayModelInfo.rendererInfos = rendererInfos.ToArray();
            return clone;
        }
    }
}
