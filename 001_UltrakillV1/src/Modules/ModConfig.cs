using BepInEx.Configuration;
using UnityEngine;

namespace UltrakillV1.Modules
{
    public static class ModConfig
    {
        /// <summary>1 = ULTRAKILL's blood amounts: 15 HP of 100 per hit, 30 on a crit, 3 per shotgun pellet or explosion, 1 per nail.</summary>
        public static ConfigEntry<float> BloodHealMultiplier;
        /// <summary>ULTRAKILL's hard damage: 35% of the damage V1 takes can't be healed back for a while. Off on Drizzle, Violent's longer delay on Monsoon and above.</summary>
        public static ConfigEntry<bool> HardDamage;

        public static ConfigEntry<float> DashStaminaCost;
        public static ConfigEntry<float> StaminaRechargeRate;

        public static ConfigEntry<float> BossWeaponDropChance;
        public static ConfigEntry<bool> UnlockAllWeapons;
        public static ConfigEntry<bool> ShowFireRateDebug;

        public static ConfigEntry<KeyCode> WeaponCycleKey;
        public static ConfigEntry<bool> ScrollWheelWeapons;
        public static ConfigEntry<bool> InvertScrollWheel;
        /// <summary>Optional extra key for slide and ground slam, in addition to RoR2's Sprint input.</summary>
        public static ConfigEntry<KeyCode> SlamKey;

        public static ConfigEntry<bool> UseExtractedSounds;

        /// <summary>Like ULTRAKILL, V1's own explosions (Core Eject cores, overpump) hurt V1.</summary>
        public static ConfigEntry<bool> ExplosionSelfDamage;
        /// <summary>Volume of ULTRAKILL's sounds, applied on top of the game's own volume settings.</summary>
        public static ConfigEntry<float> SoundVolume;

        /// <summary>ULTRAKILL's weapon terminal: drops from the sky like a Remote Caffeinator cargo delivery when the stage's teleporter event completes, if a V1 is in the run, and sells V1's weapons for the gold gathered that stage.</summary>
        public static ConfigEntry<bool> WeaponTerminal;
        /// <summary>Probability that a completed teleporter event drops a terminal.</summary>
        public static ConfigEntry<float> TerminalSpawnChance;
        /// <summary>Multiplies every weapon's price in the terminal (prices grow with the run's difficulty like chest prices).</summary>
        public static ConfigEntry<float> TerminalPriceMultiplier;
        /// <summary>V1 lowers its gun and uses the Feedbacker near the terminal, and taps its screen on every click (ULTRAKILL's shop mode).</summary>
        public static ConfigEntry<bool> TerminalAnimations;
        /// <summary>Holding the secondary zooms in at the terminal, like Fire2 does in ULTRAKILL.</summary>
        public static ConfigEntry<bool> TerminalZoom;
        /// <summary>Logs the terminal's spawn placement, occupancy and purchase checks.</summary>
        public static ConfigEntry<bool> TerminalDebugLog;

        /// <summary>Railgun damage is this multiple of V1's damage: Railgunner's M99 is 1000% of the player's damage (10), halved per enemy it pierces.</summary>
        public static ConfigEntry<float> RailgunDamageCoefficient;
        /// <summary>Weak points crit on their own (like ULTRAKILL's); extra multiplier on top, 1 keeps Railgunner's rules.</summary>
        public static ConfigEntry<float> RailgunWeakPointMultiplier;
        /// <summary>Reload time, in seconds (Railgunner: 1.5). The active reload window scales inside it.</summary>
        public static ConfigEntry<float> RailgunReloadTime;
        /// <summary>Time to bring it up to the scope, in seconds; lowering it is 1.5x faster, and the gun can fire at any part of it.</summary>
        public static ConfigEntry<float> RailgunAdsTime;
        /// <summary>Field of view through the scope (Railgunner: 18).</summary>
        public static ConfigEntry<float> RailgunAdsFov;
        /// <summary>Look sensitivity multiplier at full scope, on top of RoR2's own slowdown that matches the zoom.</summary>
        public static ConfigEntry<float> RailgunAdsSensitivity;
        /// <summary>Base price at the weapon terminal (default 200).</summary>
        public static ConfigEntry<int> RailgunPrice;

        /// <summary>
        /// Call this once at plugin load, before any setting is read; every field stays null until
        /// its Bind runs. Bind uses the section and key as the entry's identity in the config file,
        /// so renaming either one drops values users have already saved.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // The multiplier defaults to half of ULTRAKILL's blood healing. At 0.5 a normal hit
            // gives 7.5 HP and a crit gives 15.
            BloodHealMultiplier = config.Bind("Blood Mechanics", "BloodHealMultiplier", 0.5f, "Scales the health V1 gets from its enemies' blood (1 = ULTRAKILL's amounts: 15 HP of 100 per hit, 30 on a crit, 3 per shotgun pellet or explosion, 1 per nail, 10 more per kill, only when the blood reaches V1).");
            HardDamage = config.Bind("Blood Mechanics", "HardDamage", true, "ULTRAKILL's hard damage: 35% of the damage V1 takes can't be healed back for a while (greyed out on the health bar). Off on Drizzle, Violent's longer delay on Monsoon and above.");
            // With the default cost of 100 and a 300 pool, V1 gets three dashes from full.
            DashStaminaCost = config.Bind("Movement", "DashStaminaCost", 100f, "Stamina consumed per dash (max stamina is 300 = 3 bars).");
            // At 70 per second one 100-point bar refills in about 1.43 s, and an empty pool
            // refills in about 4.3 s.
            StaminaRechargeRate = config.Bind("Movement", "StaminaRechargeRate", 70f, "Stamina regenerated per second (base 70 u/s matching Ultrakill).");
            // Values outside 0 to 1 behave as never or always, depending on how the caller
            // compares them.
            BossWeaponDropChance = config.Bind("Boss Drops", "BossWeaponDropChance", 1.0f, "Probability (0.0 to 1.0) of a boss dropping an uncollected Ultrakill weapon.");
            ShowFireRateDebug = config.Bind("Debug", "ShowFireRateDebug", false, "Shows the nailguns' measured shots per second, heat and expected fire interval on the HUD.");
            UnlockAllWeapons = config.Bind("Boss Drops", "UnlockAllWeapons", false, "Start every run with the whole arsenal instead of earning the Shotgun and Nailgun from bosses (handy for testing).");
            ScrollWheelWeapons = config.Bind("Controls", "ScrollWheelWeapons", true, "Mouse wheel switches between every unlocked weapon and variant (up: next, down: previous).");
            InvertScrollWheel = config.Bind("Controls", "InvertScrollWheel", false, "Swap the mouse wheel's directions.");
            WeaponCycleKey = config.Bind("Controls", "WeaponCycleKey", KeyCode.Q, "Last used weapon (ULTRAKILL): swaps back to the previous weapon/variant; press again to swap back.");
            SlamKey = config.Bind("Controls", "SlamKey", KeyCode.None, "Optional extra key for slide (hold on the ground) and ground slam (press in the air). RoR2's Sprint input always does both: V1 slides instead of sprinting.");
            ExplosionSelfDamage = config.Bind("Gameplay", "ExplosionSelfDamage", true, "Like ULTRAKILL, V1's own explosions (Core Eject cores, overpump) damage and launch V1 when it is inside the blast.");
            UseExtractedSounds = config.Bind("Audio", "UseExtractedSounds", true, "Play V1's ULTRAKILL sounds (generated by the asset setup, or WAVs in a Sounds folder next to the plugin). When false (or they are missing) vanilla RoR2 sounds are used.");
            SoundVolume = config.Bind("Audio", "SoundVolume", 0.8f, "Volume (0.0 to 1.0) of the ULTRAKILL sounds, applied on top of the game's master and SFX volume.");

            // Keys here are shorter than the field names, such as "Enabled", so this entry is
            // found under section "Weapon Terminal" and key "Enabled".
            WeaponTerminal = config.Bind("Weapon Terminal", "Enabled", true, "ULTRAKILL's weapon terminal drops from the sky like a Remote Caffeinator delivery when a teleporter event is complete, if a V1 is in the run: buy V1's weapons with the stage's gold and pick which variants are equipped. Host setting.");
            TerminalSpawnChance = config.Bind("Weapon Terminal", "SpawnChance", 1.0f, "Probability (0.0 to 1.0) that a completed teleporter event drops a terminal. Host setting.");
            TerminalPriceMultiplier = config.Bind("Weapon Terminal", "PriceMultiplier", 1.0f, "Multiplies every weapon's price. Prices grow with the run's difficulty like chest prices. Host setting.");
            TerminalAnimations = config.Bind("Weapon Terminal", "InteractionAnimations", true, "Near the terminal V1 lowers its gun and points at the screen with the Feedbacker's index finger, tapping it on every click (ULTRAKILL's shop mode). When false the gun stays in hand.");
            TerminalZoom = config.Bind("Weapon Terminal", "SecondaryZoom", true, "Holding the secondary skill at the terminal zooms in on the screen (half field of view), as Fire2 does in ULTRAKILL.");
            // At the default of 10, the first target takes 1000% damage, the second 500% and the
            // third 250%.
            RailgunDamageCoefficient = config.Bind("Railgun", "DamageCoefficient", 10f, "Damage of a Railgun round, as a multiple of V1's damage (10 = 1000%, Railgunner's M99). Each enemy it pierces halves what the next one takes.");
            RailgunWeakPointMultiplier = config.Bind("Railgun", "WeakPointMultiplier", 1f, "Extra multiplier on weak point hits, on top of the guaranteed crit they already are (1 = Railgunner's rules).");
            // At the default of 1.5 s, the active reload window runs from 0.5 s to 0.75 s.
            RailgunReloadTime = config.Bind("Railgun", "ReloadTime", 1.5f, "Seconds the reload takes (1.5 = Railgunner). The active reload window keeps its place in it (a third to half way).");
            // At the default of 0.3 s, lowering the scope takes 0.2 s.
            RailgunAdsTime = config.Bind("Railgun", "AimDownSightsTime", 0.3f, "Seconds to bring the Railgun up to the scope. Lowering it is 1.5x quicker. The gun can fire at any point of it.");
            RailgunAdsFov = config.Bind("Railgun", "ScopeFieldOfView", 18f, "Field of view through the scope (18 = Railgunner's).");
            RailgunAdsSensitivity = config.Bind("Railgun", "ScopeSensitivity", 1f, "Look sensitivity multiplier at full scope, on top of RoR2's own slowdown that matches the zoom.");
            // This is a base price. At a 1.0 multiplier it is 200 before difficulty scaling is
            // applied.
            RailgunPrice = config.Bind("Railgun", "TerminalPrice", 200, "Base price at the weapon terminal (scaled with the difficulty like every weapon, and by the terminal's PriceMultiplier). Host setting.");
            // Bound last, but its position in the file comes from its section, not from the order
            // of calls.
            TerminalDebugLog = config.Bind("Weapon Terminal", "DebugLog", false, "Writes the terminal's spawn placement, occupancy and purchase checks to the BepInEx log.");
        }
    }
}
