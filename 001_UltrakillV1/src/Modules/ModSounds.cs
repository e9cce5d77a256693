/*
 * Plays the mod's sound cues and loads the clips they use. A static catalogue of Cue objects fills
 * the ByClip lookup as it is initialised. Each cue plays through V1AudioMixer when its clip is
 * loaded and otherwise through a RoR2 sound event. Init must run first: it loads clips from the
 * sound folder next to the assembly and from the asset bundle, then starts the mixer. Looping cues
 * are tracked in ActiveLoops by source object and cue. StartLoop, SetLoop and StopLoop share that
 * table to reach the mixer voice slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Modules
{
    /// <summary>The mod's own sounds. Each weapon/UI sound is a <see cref="Cue"/>
    /// that plays its extracted clip through the mod's audio mixer when the clip
    /// is loaded. Cues without a clip fall back to a RoR2 sound event.</summary>
    public static class ModSounds
    {
        public const string SoundFolderName = "Sounds"; // matches the Sounds folder in the solution

        /// <summary>Maps each clip name to its cue.</summary>
        private static readonly Dictionary<string, Cue> ByClip = new Dictionary<string, Cue>();

        /// <summary>The cue whose extracted clip is <paramref name="clip"/>, or null.</summary>
        public static Cue FindByClip(string clip)
        {
            // Returns null for a null or empty name and for any name no cue registered. When two
            // cues share a clip, the one constructed last wins.
            return string.IsNullOrEmpty(clip) || !ByClip.TryGetValue(clip, out var cue) ? null : cue;
        }

        /// <summary>
        /// Load the extracted WAV clips from the sound folder and the asset
        /// bundle, then start the audio mixer.
        /// </summary>
        public static void Init()
        {
            // With extracted sounds disabled, Init returns before loading clips or starting the
            // mixer.
            if (!ModConfig.UseExtractedSounds.Value)
            {
                Debug.Log("[UltrakillV1] Extracted sounds disabled in config; using vanilla RoR2 sounds.");
                return;
            }

            // The folder sits beside the mod's own DLL, so moving the assembly moves where clips
            // are looked for.
            string soundFolder = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SoundFolderName);
            // The returned count is used only in the log message; the mixer's ClipCount is what
            // decides whether to start.
            var loaded = V1AudioMixer.LoadClips(soundFolder);

            // Also the clips stored in the bundle as ".../sounds/{Name}.bytes" TextAssets.
            int fromBundle = 0;
            AssetBundle bundle = ModAssets.MainAssetBundle;
            // Without a bundle, only the folder clips are used.
            if (bundle)
            {
                foreach (string assetName in bundle.GetAllAssetNames())
                {
                    // Only assets under a "sounds" folder with a .bytes extension are treated as
                    // WAV data; other bundle assets are skipped.
                    if (assetName.Contains("/sounds/") && assetName.EndsWith(".bytes"))
                    {
                        TextAsset wav = bundle.LoadAsset<TextAsset>(assetName);
                        // The clip is named by the file name alone. For example,
                        // ".../sounds/piercer_fire.bytes" becomes "piercer_fire", which is the
                        // name a cue looks up. The counter only goes up when the mixer accepts the
                        // clip.
                        if (wav && V1AudioMixer.LoadClip(Path.GetFileNameWithoutExtension(assetName), wav.bytes))
                            fromBundle++;
                    }
                }
            }

            // ClipCount covers both sources, so zero means neither the folder nor the bundle gave
            // a usable clip.
            if (V1AudioMixer.ClipCount == 0)
            {
                Debug.LogWarning($"[UltrakillV1] No sounds found (folder {soundFolder} or bundle); using vanilla RoR2 sounds.");
                return;
            }

            // The Shutdown hook is registered only when the mixer actually started.
            if (V1AudioMixer.Start())
            {
                Debug.Log($"[UltrakillV1] Audio mixer started with {V1AudioMixer.ClipCount} clips " +
                          $"({loaded} from {soundFolder}, {fromBundle} from the bundle)");
                Application.quitting += V1AudioMixer.Shutdown;
            }
        }

        /// <summary>Per-frame: update 3D panning for every active voice.</summary>
        public static void Update()
        {
            // Meant to run every frame so looping and one-shot voices follow their source objects'
            // positions.
            V1AudioMixer.UpdateSpatial();
        }

        /// <summary>
        /// Play a cue. <paramref name="pitch"/> is a per-play multiplier,
        /// <paramref name="volume"/> a per-play multiplier on the cue's own
        /// level.
        /// </summary>
        public static void Play(Cue cue, GameObject source, float pitch = 1f, float volume = 1f)
        {
            // A destroyed or missing source plays nothing, so callers don't need to check.
            if (!source || cue == null) return;

            // Checked at play time, so the choice follows whichever clips Init managed to load.
            if (cue.UsesExtractedClip)
            {
                // The final level is the cue's level times the per-play multiplier. For example,
                // PiercerFire at 0.8 with volume 0.5 plays at 0.4. The false argument makes the
                // voice a one-shot, unlike StartLoop's true.
                V1AudioMixer.Play(cue.Clip, source, cue.Volume * volume, false, pitch);
                return;
            }

            // The fallback event plays without the pitch and volume multipliers. Cues built with a
            // null event stay silent when their clip is missing.
            if (!string.IsNullOrEmpty(cue.FallbackEvent))
                Util.PlaySound(cue.FallbackEvent, source);
        }

        /// <summary>
        /// Start a looping cue for <paramref name="source"/>; does nothing if it
        /// is already running. Falls back to the cue's one-shot when the clip
        /// isn't loaded.
        /// </summary>
        public static void StartLoop(Cue cue, GameObject source)
        {
            if (!source) return;
            // Keying on the instance id and the cue lets one object run several loops at once and
            // lets different objects run the same cue separately.
            var key = (source.GetInstanceID(), cue);
            if (ActiveLoops.ContainsKey(key)) return;

            // Only the extracted path records a slot. The fallback one-shot adds no entry, so each
            // later StartLoop call for that pair plays the one-shot again.
            if (cue.UsesExtractedClip)
                ActiveLoops[key] = V1AudioMixer.Play(cue.Clip, source, cue.Volume, true, 1f);
            else
                Play(cue, source);
        }

        /// <summary>
        /// Adjust a running loop's level and pitch. No-op when the loop isn't
        /// running.
        /// </summary>
        public static void SetLoop(Cue cue, GameObject source, float volume, float pitch)
        {
            if (!source) return;
            // The level is recomputed from the cue's own level each call. For example,
            // CoreChargeLoop at 0.5 with volume 0.6 gives 0.3. Loops started through the fallback
            // have no slot, so nothing changes for them.
            if (ActiveLoops.TryGetValue((source.GetInstanceID(), cue), out int slot))
                V1AudioMixer.SetVoice(slot, cue.Volume * volume, pitch);
        }

        /// <summary>Stop a running loop.</summary>
        public static void StopLoop(Cue cue, GameObject source)
        {
            if (!source) return;
            var key = (source.GetInstanceID(), cue);
            if (ActiveLoops.TryGetValue(key, out int slot))
            {
                V1AudioMixer.Stop(slot);
                // Removing the entry lets a later StartLoop for the same source and cue start a
                // fresh voice.
                ActiveLoops.Remove(key);
            }
        }

        // --- The catalogue -------------------------------------------------

        public sealed class Cue
        {
            /// <summary>Extracted clip name, or null.</summary>
            public readonly string Clip;
            /// <summary>Fallback RoR2 sound event when the clip is missing.</summary>
            public readonly string FallbackEvent;
            /// <summary>Per-cue level multiplier.</summary>
            public readonly float Volume;

            /// <summary>
            /// The volume defaults to 1, which leaves the clip at its mixer level.
            /// </summary>
            public Cue(string clip, string fallbackEvent, float volume = 1f)
            {
                Clip = clip;
                FallbackEvent = fallbackEvent;
                Volume = volume;
                // Registration happens while the static catalogue fields are being initialised.
                // ByClip is declared above them, so it already exists at that point.
                if (!string.IsNullOrEmpty(clip)) ByClip[clip] = this;
            }

            /// <summary>
            /// Evaluated on every access rather than stored, so a cue created before Init still
            /// switches to its clip once it is loaded.
            /// </summary>
            public bool UsesExtractedClip => V1AudioMixer.HasClip(Clip);
        }

        // Weapons
        public static readonly Cue PiercerFire   = new Cue("piercer_fire",        "Play_bandit2_m1_rifle", 0.8f);
        public static readonly Cue PiercerCharging       = new Cue("piercer_charging",        "Play_railgunner_R_gun_chargeUp", 0.6f);
        public static readonly Cue PiercerChargeLoop     = new Cue("piercer_charge_loop",     "Play_railgunner_R_gun_chargeUp", 1.0f);
        public static readonly Cue PiercerCharged        = new Cue("piercer_charged",         "Play_railgunner_R_gun_ready", 1.0f);
        public static readonly Cue PiercerChargedFire    = new Cue("piercer_charged_fire",    "Play_railgunner_R_fire", 1.8f);
        public static readonly Cue CoinToss      = new Cue("coin_toss",            "Play_UI_coin");
        public static readonly Cue CoinRicochet  = new Cue("coin_ricochet",        "Play_railgunner_m2_headshot");
        public static readonly Cue ShotgunFire   = new Cue("shotgun_fire",         "Play_bandit2_m1_shotgun", 0.8f);
        public static readonly Cue CoreEject     = new Cue("core_eject",           "Play_commando_M2_grenade_throw", 0.8f);
        public static readonly Cue CoreChargeLoop = new Cue("core_charge_loop",    "Play_engi_M2_charge", 0.5f);
        public static readonly Cue ShotgunPump1       = new Cue("shotgun_pump1",        "Play_bandit2_m1_reload_bullet");
        /// <summary>
        /// A null fallback means this cue is silent unless its extracted clip is loaded; the same
        /// holds for the other null-event cues below.
        /// </summary>
        public static readonly Cue ShotgunPumpCharge  = new Cue("shotgun_pump_charge",  null, 0.45f);
        public static readonly Cue ShotgunPump        = new Cue("shotgun_pump",         "Play_bandit2_m1_reload_bullet", 0.8f);
        public static readonly Cue OverpumpBeep       = new Cue("shotgun_overpump_beep", "Play_UI_crit", 0.8f);
        public static readonly Cue Explosion     = new Cue("explosion",            "Play_commando_M2_grenade_explo", 0.9f);
        public static readonly Cue ExplosionSuper = new Cue("explosion_super",     "Play_engi_M2_explo", 1f);

        // Nailgun
        public static readonly Cue NailgunFire   = new Cue("nailgun_fire",         "Play_MULT_m1_smg_shoot", 0.45f);
        public static readonly Cue NailgunSpin   = new Cue("nailgun_spin",         null, 0.2f);
        public static readonly Cue MagnetThrow   = new Cue("magnet_throw",         "Play_engi_M2_throw", 0.8f);
        
        // Sawblade launcher
        public static readonly Cue SawFire = new Cue("saw_fire", "Play_MULT_m1_sawblade_active_loop", 0.45f);
        public static readonly Cue SawHit = new Cue("saw_hit", null, 0.3f);
        public static readonly Cue SawBounce       = new Cue("saw_bounce",       null, 0.25f);
        public static readonly Cue SawBreak        = new Cue("saw_break",        null, 0.45f);

        // Railcannon
        public static readonly Cue RailcannonFire  = new Cue("railcannon_fire",   "Play_railgunner_R_fire", 0.65f);
        public static readonly Cue RailcannonReady = new Cue("railcannon_ready",  "Play_railgunner_R_gun_ready", 0.5f);
        public static readonly Cue RailcannonFullLoop = new Cue("railcannon_full_loop", null, 0.35f);

        // Rocket launcher
        public static readonly Cue RocketFire = new Cue("rocket_fire", "Play_commando_M2_grenade_throw", 0.85f);
        public static readonly Cue RocketLoop = new Cue("rocket_loop", null, 0.2f);
        public static readonly Cue RocketClunk = new Cue("rocket_clunk", null, 0.5f);
        /// <summary>
        /// No level is given, so this cue and RocketUnfreeze play at 1.
        /// </summary>
        public static readonly Cue RocketFreeze   = new Cue("rocket_freeze",   "Play_UI_menuClick");
        public static readonly Cue RocketUnfreeze = new Cue("rocket_unfreeze", "Play_UI_menuClick");
        public static readonly Cue RocketTickLoop = new Cue("rocket_tick_loop", null, 0.5f);
        public static readonly Cue RocketWindup = new Cue("rocket_windup", null, 0.5f);
        public static readonly Cue RocketRide    = new Cue("rocket_ride",    null, 0.75f);
        public static readonly Cue RocketLevelUp = new Cue("rocket_levelup", null, 0.33f);

        // Cannon fist
        public static readonly Cue CannonChargeLoop = new Cue("cannon_charge_loop", "Play_engi_M2_charge", 0.4f);
        public static readonly Cue CannonballHit = new Cue("cannonball_hit", "Play_loader_m1_impact", 0.85f);
        public static readonly Cue CannonballBreak = new Cue("cannonball_break", "Play_loader_m1_impact", 1f);

        // Enemy zaps
        public static readonly Cue ElectricZap      = new Cue("electric_zap",     "Play_mage_m1_impact_lightning", 0.75f);
        public static readonly Cue NailZap          = new Cue("nail_zap",         null, 0.85f);
        public static readonly Cue ElectricityBig   = new Cue("electricity_big",  "Play_mage_R_lightningBlast", 0.75f);

        // Fist punches
        public static readonly Cue PunchSwing = new Cue("punch_swing", "Play_loader_m1_swing", 0.8f);
        public static readonly Cue PunchHit   = new Cue("punch_hit",   "Play_loader_m1_impact", 1f);

        // Parry
        public static readonly Cue Parry       = new Cue("parry",        "Play_Char_Enforcer_Prot_Serve_Parry");
        /// <summary>
        /// This cue reuses the coin ricochet clip. Because it is constructed after CoinRicochet,
        /// FindByClip("coin_ricochet") returns this cue.
        /// </summary>
        public static readonly Cue ParryFlash  = new Cue("coin_ricochet", null, 1f);

        // Movement / body
        public static readonly Cue Dash        = new Cue("dash",         "Play_huntress_shift_mini_blink", 0.8f);
        public static readonly Cue SlideLoop   = new Cue("slide_loop",   "Play_commando_shift", 0.5f);
        public static readonly Cue SlamImpact  = new Cue("slam_impact",  "Play_parent_attack1_slam");
        public static readonly Cue WallJump    = new Cue("wall_jump",    "Play_char_land", 0.8f);
        public static readonly Cue WeaponSwap  = new Cue("weapon_swap",  "Play_railgunner_R_gun_swap", 0.7f);

        // Terminal
        public static readonly Cue TerminalClick = new Cue("terminal_click", "Play_UI_menuClick", 0.66f);
        public static readonly Cue TerminalOk    = new Cue("terminal_ok",    "Play_UI_menuClick", 0.4f);
        public static readonly Cue TerminalError = new Cue("terminal_error", "Play_UI_insufficient_funds", 0.5f);
        public static readonly Cue TerminalDrawer = new Cue("terminal_drawer", null, 0.6f);

        /// <summary>Active loops: (source instance, cue) → mixer voice slot.</summary>
        private static readonly Dictionary<(int, Cue), int> ActiveLoops = new Dictionary<(int, Cue), int>();
    }
}
