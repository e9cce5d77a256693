/*
 * Runs a V1 body, spawned from the prefab the plug-in registers, through hand-driven frames and
 * checks its parts: coin charges, healing from hits, the weapon item tables, weapon switching on
 * pickup, the HUD stamina bar, the skill state machines, and the core, cannonball, saw and coin
 * explosives and parries. Each test spawns its own V1 through SpawnV1 or SpawnPlayerV1. Time moves
 * only through Frame, which sets the static Time values and sends Update, so the order of Frame
 * calls is the timeline. The constructor resets shared config before every test, because the
 * plug-in instance and its settings outlive single tests.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using WeaponType = UltrakillV1.Components.V1WeaponManager.WeaponType;

// The plug-in and the game stand-in keep static state (config, catalogs, time), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UltrakillV1.Tests
{
    // The body's parts (coins, blood, cores, cannonballs, items, state machines) on a V1 spawned
    // from the body prefab that the loaded plug-in builds.
    public class BodyPartsTests
    {
        /// <summary>
        /// Static so the plug-in object is made once and shared, since xUnit builds a new instance
        /// of the class for every test; the Unity-style truth test makes a new one only when the
        /// object is missing or destroyed.
        /// </summary>
        private static UltrakillV1Plugin _plugin;

        /// <summary>
        /// Loads the plug-in on first use, then sets the blood heal multiplier back to 1 so the
        /// heal amounts in BloodHealsByTheHit hold whatever an earlier test set.
        /// </summary>
        public BodyPartsTests()
        {
            if (!_plugin) _plugin = new GameObject("BepInEx").AddComponent<UltrakillV1Plugin>();
            ModConfig.BloodHealMultiplier.Value = 1f;
        }

        /// <summary>
        /// Stats are recalculated so full health is set; health then starts at 10 so a heal shows
        /// as a rise from a known value.
        /// </summary>
        private static GameObject SpawnV1(Vector3 position)
        {
            GameObject body = Object.Instantiate(Prefabs.V1CharacterBodyPrefab, position, Quaternion.identity);
            body.GetComponent<CharacterBody>().RecalculateStats();
            body.GetComponent<HealthComponent>().health = 10f;
            return body;
        }

        /// <summary>
        /// Moves time forward by the given seconds and sends Update to every component on the
        /// object; a zero step runs an Update without letting time pass.
        /// </summary>
        private static void Frame(GameObject go, float seconds)
        {
            Time.deltaTime = seconds;
            Time.time += seconds;
            go.SendMessage("Update");
        }

        [Fact]
        public void CoinsAreSpentAndRefillOverTime()
        {
            GameObject v1 = SpawnV1(Vector3.zero);
            V1CoinCharges coins = v1.GetComponent<V1CoinCharges>();
            Frame(v1, 0f);

            // Four coins spent leave none. Two seconds give half a charge, so one coin takes four
            // seconds, and after two more seconds exactly one can be spent again.
            Assert.Equal(4, coins.MaxCoins);
            for (int i = 0; i < 4; i++) Assert.True(coins.TryConsume());
            Assert.False(coins.TryConsume());

            Frame(v1, 2f);
            Assert.Equal(0.5f, coins.RechargeProgress, 3);
            Assert.False(coins.TryConsume());
            Frame(v1, 2f);
            Assert.True(coins.TryConsume());
        }

        /// <summary>
        /// Heal in percent of V1's full health per hit: 15 plain, 30 crit, 3 and 1 for hits tagged
        /// with the shotgun and nail blood types, 25 for a kill, and nothing for a crit kill at 7
        /// m, while every other row stands 5 m off. With 100 full health a plain hit must take
        /// health from 10 to 25.
        /// </summary>
        [Theory]
        [InlineData(false, 0, false, 5f, 15f)]
        [InlineData(true, 0, false, 5f, 30f)]
        [InlineData(false, 1, false, 5f, 3f)]
        [InlineData(false, 2, false, 5f, 1f)]
        [InlineData(false, 0, true, 5f, 25f)]
        [InlineData(true, 0, true, 7f, 0f)]
        public void BloodHealsByTheHit(bool crit, int tag, bool killed, float distance, float hpOf100)
        {
            GameObject v1 = SpawnV1(Vector3.zero);
            HealthComponent health = v1.GetComponent<HealthComponent>();
            GameObject victim = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LemurianBody"),
                new Vector3(distance, 0f, 0f), Quaternion.identity);
            // A victim left at 0 health is the killed case of the table.
            victim.GetComponent<HealthComponent>().health = killed ? 0f : 50f;

            var info = new DamageInfo { attacker = v1, crit = crit, damage = 20f };
            if (tag == 1) info.AddModdedDamageType(ModDamageTypes.ShotgunBloodDamageType);
            if (tag == 2) info.AddModdedDamageType(ModDamageTypes.NailBloodDamageType);
            // The hit goes through the game's on-hit event with V1 as attacker, so the heal must
            // come from that event.
            GlobalEventManager.instance.OnHitEnemy(info, victim);

            Assert.Equal(10f + hpOf100 * health.fullHealth / 100f, health.health, 3);
        }

        [Fact]
        public void ItemTablesAreFilledAndWeaponsFoundByTheirItem()
        {
            // Ten weapons can be unlocked; the railgun is cheat-only and absent from the drop
            // list, and the marksman revolver has no item.
            Assert.Equal(10, ModItems.UnlockableWeapons.Count());
            Assert.True(ModItems.IsCheatOnly(WeaponType.Railgun));
            Assert.DoesNotContain(WeaponType.Railgun, ModItems.DroppableWeapons);
            Assert.Null(ModItems.ItemFor(WeaponType.RevolverMarksman));

            // Round trip: the weapon's item shows its name through its language token, and its
            // item index maps back to the same weapon.
            ItemDef item = ModItems.ItemFor(WeaponType.RocketCannonball);
            Assert.Equal("S.R.S. Cannon Rocket Launcher", Language.GetString(item.nameToken));
            Assert.True(ModItems.TryGetWeapon(item.itemIndex, out WeaponType weapon));
            Assert.Equal(WeaponType.RocketCannonball, weapon);
        }

        // A player's V1, the body of the given master (a new one when none is given).
        private static GameObject SpawnPlayerV1(GameObject masterObject = null)
        {
            // Without a given master a bare one with a network identity, master and inventory is
            // made, so each call without an argument starts a new player; passing an earlier
            // body's master gives the new body that same master and inventory.
            if (!masterObject) masterObject = new GameObject("V1Master", typeof(NetworkIdentity), typeof(CharacterMaster), typeof(Inventory));
            GameObject v1 = SpawnV1(Vector3.zero);
            CharacterBody body = v1.GetComponent<CharacterBody>();
            // Links body and master both ways and marks the body player-controlled before the
            // first zero-length frame runs the body's Update against that master.
            body.masterObject = masterObject;
            body.isPlayerControlled = true;
            masterObject.GetComponent<CharacterMaster>().bodyInstanceObject = v1;
            Frame(v1, 0f);
            return v1;
        }

        [Fact]
        public void APickedUpWeaponIsSwitchedToOnlyWhenTheLoadoutCarriesIt()
        {
            V1WeaponManager first = SpawnPlayerV1().GetComponent<V1WeaponManager>();
            GameObject masterObject = first.Body.masterObject;
            Inventory inventory = masterObject.GetComponent<Inventory>();

            // The player takes the shotgun off the loadout; the next body gets its item later.
            first.UnlockWeapon(WeaponType.Shotgun);
            // Finds the shotgun's terminal entry and cycles it one step on the first body, which
            // must succeed; the second body then spawns on the same master and inventory.
            Assert.True(V1TerminalCatalog.TryFind(WeaponType.Shotgun, out var variant, out _));
            Assert.True(V1Loadout.Cycle(first, variant, 1));
            V1WeaponManager weapons = SpawnPlayerV1(masterObject).GetComponent<V1WeaponManager>();
            WeaponType held = weapons.CurrentWeapon;

            // Picking up the shotgun item unlocks it on the second body yet leaves the held weapon
            // unchanged, while the nailgun item right after switches to the nailgun.
            inventory.GiveItem(ModItems.ItemFor(WeaponType.Shotgun).itemIndex);
            Assert.True(weapons.IsWeaponUnlocked(WeaponType.Shotgun));
            Assert.Equal(held, weapons.CurrentWeapon);
            inventory.GiveItem(ModItems.ItemFor(WeaponType.Nailgun).itemIndex);
            Assert.Equal(WeaponType.Nailgun, weapons.CurrentWeapon);
        }

        [Fact]
        public void HudBarsCopyTheHealthBarArtWithoutItsOverlays()
        {
            GameObject v1 = SpawnPlayerV1();
            // Builds a named UI child under the given parent; false keeps its local values instead
            // of its world ones.
            RectTransform Part(string name, Transform parent)
            {
                var part = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
                part.SetParent(parent, false);
                return part;
            }
            // A minimal HUD whose health bar holds five children in this order, the source the
            // stamina bar is copied from.
            RectTransform root = Part("HUD", null);
            RectTransform health = Part("HealthBar", root);
            HealthBar bar = health.gameObject.AddComponent<HealthBar>();
            bar.style = ScriptableObject.CreateInstance<HealthBarStyle>();
            bar.style.barPrefab = new GameObject("Bar", typeof(RectTransform), typeof(Image));
            // Stripped pieces before and after the art that stays.
            bar.eliteBackdropRectTransform = Part("Backdrop", health);
            bar.barContainer = Part("Container", health);
            bar.criticallyHurtImage = Part("Hurt", health).gameObject.AddComponent<Image>();
            Part("Frame", health);
            bar.deadImage = Part("Dead", health).gameObject.AddComponent<Image>();
            HUD hud = root.gameObject.AddComponent<HUD>();
            hud.targetMaster = v1.GetComponent<CharacterBody>().master;
            hud.healthBar = bar;

            // After one LateUpdate on V1, the HUD root must hold a child named V1StaminaBar whose
            // children are exactly Container then Frame.
            v1.SendMessage("LateUpdate");
            Transform copy = root.Find("V1StaminaBar");
            Assert.Equal(new[] { "Container", "Frame" }, Enumerable.Range(0, copy.childCount).Select(i => copy.GetChild(i).name));
            // Removes the HUD so it does not linger into later tests.
            Object.Destroy(root.gameObject);
        }

        [Fact]
        public void BodyPrefabHasTheStateMachinesItsSkillsRunOn()
        {
            // For each skill that runs on its own state machine, the prefab must have a machine of
            // that custom name that idles in EntityStates.Idle and is listed in the prefab's
            // NetworkStateMachine.
            NetworkStateMachine network = Prefabs.V1CharacterBodyPrefab.GetComponent<NetworkStateMachine>();
            foreach (var skill in new[] { Skills.UtilityDashSkillDef, Skills.SecondaryRailcannonZoomSkillDef,
                         Skills.SecondaryRailgunScopeSkillDef, Skills.SecondaryRocketCannonballSkillDef })
            {
                EntityStateMachine machine = EntityStateMachine.FindByCustomName(Prefabs.V1CharacterBodyPrefab, skill.activationStateMachineName);
                Assert.NotNull(machine);
                Assert.Equal(typeof(EntityStates.Idle), machine.mainStateType.stateType);
                Assert.Contains(machine, network.stateMachines);
            }
        }

        [Fact]
        public void ShotCoreExplodesTwiceAsFarAsOneThatHitsSomething()
        {
            GameObject v1 = SpawnV1(Vector3.zero);
            HealthComponent health = v1.GetComponent<HealthComponent>();
            // Full health, so self damage from an explosion shows as a drop.
            health.health = health.fullHealth;
            // The cores land 10 m from V1: beyond the 7 m of an impact, within the 14 m of a super explosion.
            V1CoreEject Eject()
            {
                // Entering the shotgun bomb state on the Weapon machine ejects a core; the newest
                // is the last active V1CoreEject, and it is moved onto the +z ray used below.
                EntityStateMachine.FindByCustomName(v1, "Weapon").SetState(new SkillStates.ShotgunBomb());
                V1CoreEject core = V1Explosive.Active.OfType<V1CoreEject>().Last();
                core.transform.position = new Vector3(0f, 0f, 10f);
                return core;
            }

            V1CoreEject hit = Eject();
            // An impact, sent with no collision data, must destroy the core (a destroyed Unity
            // object tests false) and leave V1's health untouched.
            hit.gameObject.SendMessage("OnCollisionEnter", (Collision)null);
            Assert.False(hit);
            Assert.Equal(health.fullHealth, health.health);

            V1CoreEject shot = Eject();
            // The shot core must be what a 50 m ray along +z from V1 finds; a revolver hit on it
            // costs V1 CoreSelfDamageFraction of full health, so a fraction of 0.25 on 100 full
            // health would leave 75.
            Assert.Same(shot, V1Explosive.FindOnRay(new Ray(Vector3.zero, Vector3.forward), 50f));
            shot.Detonate(v1, V1Explosive.Hit.Revolver);
            Assert.False(shot);
            Assert.Equal(health.fullHealth * (1f - V1Explosions.CoreSelfDamageFraction), health.health, 3);
        }

        [Fact]
        public void PunchedCannonballFliesStraightAndIsOwnedUntilGone()
        {
            GameObject v1 = SpawnV1(Vector3.zero);
            // A cannonball spawned 1 m up and 1 m ahead, moving forward, is listed as owned; one
            // 0.1 s physics step lowers its centre, so it falls while unpunched.
            V1Cannonball ball = V1Cannonball.Spawn(v1, new Vector3(0f, 1f, 1f), Vector3.forward, false);
            Assert.Contains(ball, V1Cannonball.Owned);
            Time.fixedDeltaTime = 0.1f;
            ball.gameObject.SendMessage("FixedUpdate");
            Assert.True(ball.Center.y < 1f);

            ParryZone zone = v1.AddComponent<ParryZone>();
            zone.Owner = v1;
            zone.IsActive = true;
            Vector3 start = ball.Center;
            // A parry along a ray pointing up must hit the ball; the next 0.1 s step then moves it
            // exactly FullSpeed times 0.1 straight up with no drop, so a speed of 50 would give 5
            // m.
            Assert.True(zone.CheckAndPerformParry(new Ray(Vector3.zero, Vector3.up), true, true));
            ball.gameObject.SendMessage("FixedUpdate");
            Assert.Equal(start + Vector3.up * (V1Cannonball.FullSpeed * 0.1f), ball.Center);
            Assert.Contains(ball, V1Cannonball.Owned);

            // It stays owned after the punch and leaves the owned list only when detonated.
            ball.Detonate(v1, V1Explosive.Hit.Revolver);
            Assert.DoesNotContain(ball, V1Cannonball.Owned);
        }

        [Fact]
        public void ASwingPunchesASawAndACoinThatComeIntoReachDuringIt()
        {
            GameObject v1 = SpawnV1(Vector3.zero);
            ParryZone zone = v1.AddComponent<ParryZone>();
            zone.Owner = v1;
            zone.IsActive = true;
            Ray aim = new Ray(Vector3.zero, Vector3.forward);
            Vector3 far = new Vector3(0f, 0f, 50f);

            // A saw in a magnet's field turns punchable.
            V1Magnet.Throw(v1, far, Vector3.forward);
            // The saw spawns 50 m ahead where the magnet was thrown; after one 0.01 s physics step
            // it must be punchable.
            V1Sawblade saw = V1Sawblade.Spawn(v1, null, far, Vector3.forward, false, 1f);
            Time.fixedDeltaTime = 0.01f;
            saw.gameObject.SendMessage("FixedUpdate");
            Assert.True(saw.Punchable);
            // Out of reach the parry misses; moved to exactly ParryReach along the aim, the same
            // still-active zone hits, so a saw that arrives during the swing is punched.
            Assert.False(zone.CheckAndPerformParry(aim, true, true));
            saw.transform.position = aim.GetPoint(zone.ParryReach);
            Assert.True(zone.CheckAndPerformParry(aim, true, true));

            // A coin tossed at the far point and aged CoinController.HittableAfter seconds in one
            // frame is missed far away, hit at the reach distance, and destroyed by the hit.
            CoinController coin = Object.Instantiate(ModAssets.CoinPrefab, far, Quaternion.identity).GetComponent<CoinController>();
            coin.Toss(v1, far, Vector3.forward, Vector3.zero);
            Frame(coin.gameObject, CoinController.HittableAfter);
            Assert.False(zone.CheckAndPerformParry(aim, true, true));
            coin.transform.position = aim.GetPoint(zone.ParryReach);
            Assert.True(zone.CheckAndPerformParry(aim, true, true));
            Assert.False(coin);
        }
    }
}
