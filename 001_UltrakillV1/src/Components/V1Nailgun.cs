/*
 * Holds one character's nailgun resources: ammo, saws, heat sinks, saw heat sinks, magnet charge,
 * drum spin and a single Heat value that every gauge reads through its aliases. Update runs only
 * where the body has effective authority: it refills ammo and saws while Firing is false, lets
 * UpdateHeat move Heat by the rule of the current weapon, clamps and recharges the sink pools,
 * drives the spin and its looping sound, then refills magnet charge. Firing, SawFiring and
 * OverheatFiring are only read here, while BurnOut is set by TryBurnOut and cleared by UpdateHeat.
 * Capacities grow with BonusCharges.
 */
using System.Collections.Generic;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>Per-character nailgun heat, ammo, heat sinks, saws and magnets.</summary>
    public class V1Nailgun : MonoBehaviour
    {
        public const float MaxAmmo = 100f;
        /// <summary>
        /// 5 ammo per second, so an empty gun refills in 20 seconds, but only while Firing is
        /// false.
        /// </summary>
        public const float AmmoRechargePerSecond = 100f / 20f;

        public const int MaxMagnets = 3;
        public const float MagnetRechargePerSecond = 3f;

        public const float HeatCooling = 0.3f; // heat units per second (1 -> 0)
        public const float FireInterval = 0.04f; // normal fire rate (25/s)
        public const float OverheatFireRate = 4f; // shots per second at low overheat
        public const float HeatUpRate = 0.55f; // heat units per second while overheat fires
        public const float BurnOutCooling = 1f; // heat units per second while burning out
        public const float MaxHeatSinks = 2f;
        public const float HeatSinkRechargePerSecond = MaxHeatSinks / 16f; // 16 seconds, and only between shots

        public const float MaxSaws = 10f;
        /// <summary>
        /// 0.5 saws per second, 20 seconds from empty; Update gates this on Firing, not SawFiring.
        /// </summary>
        public const float SawRechargePerSecond = MaxSaws / 20f;

        public const float SawFireRate = 24f;
        public const float SawHeatPerShot = 0.125f;
        public const float MaxSawHeatSinks = 1f;
        public bool SawFiring;

        public const float MinSpin = 250f;
        public const float HeatSpin = 2250f;
        public const float SpinDeceleration = 1000f;
        public float SpinSpeed;
        public float Heat;
        public bool Firing;

        public float Saws = MaxSaws;
        public float SawHeatSinks = MaxSawHeatSinks;
        public float LastSawShot = -10f;

        // The saw and overheat gauges share the nailgun's heat.
        public float SawHeat
        {
            get => Heat;
            set => Heat = value;
        }

        /// <summary>
        /// 1 with no bonus stock; each bonus charge adds one.
        /// </summary>
        public float SawHeatSinkCapacity => MaxSawHeatSinks + BonusCharges;

        /// <summary>
        /// Picks a shot rate and divides it by MaxAmmo; UpdateHeat compares the result with seconds
        /// since LastSawShot. Above half heat the rate climbs linearly: heat 0.8 gives 24 + 0.3 *
        /// 65 = 43.5, so 0.435; heat 1 gives 56.5, so 0.565.
        /// </summary>
        public float SawInterval(bool overheat)
        {
            float rate;
            if (!overheat)
                rate = SawFireRate;
            else if (SawHeatSinks < MaxSawHeatSinks)
                rate = 74f;
            else if (SawHeat < 0.5f)
                rate = SawFireRate;
            else
                rate = SawFireRate + (SawHeat - 0.5f) * 65f;
            return rate / MaxAmmo;
        }
        public float HeatSinks = MaxHeatSinks;
        public float Ammo = MaxAmmo;
        public float MagnetCharge = MaxMagnets;

        public float OverheatHeat
        {
            get => Heat;
            set => Heat = value;
        }

        /// <summary>
        /// Same scheme: heat 0.9 gives 4 + 0.4 * 7 = 6.8, so 0.068; a spent sink gives 0.14 and
        /// burnout 0.015.
        /// </summary>
        public float OverheatInterval
        {
            get
            {
                float rate;
                if (BurnOut)
                    rate = 1.5f;
                else if (HeatSinks < 1f)
                    rate = 14f;
                else if (OverheatHeat < 0.5f)
                    rate = OverheatFireRate;
                else
                    rate = OverheatFireRate + (OverheatHeat - 0.5f) * 7f;
                return rate / MaxAmmo; // rate normalized to ammo-drain units/second
            }
        }

        /// <summary>The overheat gauge redlines, removes a heat sink, and cools at a fixed high rate.</summary>
        public bool TryBurnOut()
        {
            // Needs a whole sink, so 1.6 sinks become 0.6; UpdateHeat then cools at BurnOutCooling
            // and clears BurnOut once Heat reaches 0.
            if (BurnOut || HeatSinks < 1f || OverheatHeat < 0.1f)
                return false;
            BurnOut = true;
            HeatSinks--;
            return true;
        }

        /// <summary>
        /// Time stamps in firing order, oldest first.
        /// </summary>
        private readonly Queue<float> _shotTimes = new Queue<float>();

        /// <summary>Records a shot for ShotsLastSecond.</summary>
        public void RecordShot() => _shotTimes.Enqueue(Time.time);

        public int ShotsLastSecond
        {
            get
            {
                // Pruning happens on read; since stamps are in time order, stopping at the first
                // recent one drops every stale entry.
                while (_shotTimes.Count > 0 && Time.time - _shotTimes.Peek() > 1f)
                    _shotTimes.Dequeue();
                return _shotTimes.Count;
            }
        }

        private CharacterBody _body;
        private V1WeaponManager _weapons;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _weapons = GetComponent<V1WeaponManager>();
        }

        public bool BurnOut;
        public bool OverheatFiring;

        private void Update()
        {
            // Other instances keep their values untouched.
            if (!_body || !_body.hasEffectiveAuthority)
                return;

            float dt = Time.deltaTime;

            if (!Firing)
                Ammo = Mathf.MoveTowards(Ammo, MaxAmmo, AmmoRechargePerSecond * dt);

            if (!Firing)
                Saws = Mathf.MoveTowards(Saws, MaxSaws, SawRechargePerSecond * dt);

            UpdateHeat(dt);

            // Pulls the pool down if BonusCharges drops.
            if (SawHeatSinks > SawHeatSinkCapacity)
                SawHeatSinks = SawHeatSinkCapacity;
            // 0.125 per second refills one saw sink in 8 seconds.
            if (!SawFiring && SawHeatSinks < SawHeatSinkCapacity)
                SawHeatSinks = Mathf.MoveTowards(SawHeatSinks, SawHeatSinkCapacity, 0.125f * dt);

            // Heat sinks recharge between shots only.
            if (HeatSinks > HeatSinkCapacity)
                HeatSinks = HeatSinkCapacity;
            // Same clamp for magnets when capacity shrinks.
            if (MagnetCharge > MagnetCapacity)
                MagnetCharge = MagnetCapacity;
            // Only OverheatFiring pauses this; 2 sinks take 16 seconds from empty.
            if (!OverheatFiring)
                HeatSinks = Mathf.MoveTowards(HeatSinks, HeatSinkCapacity, HeatSinkRechargePerSecond * dt);

            // Drum speed follows the weapon's heat while firing and winds down otherwise.
            if (Firing)
                SpinSpeed = MinSpin + Heat * HeatSpin;
            else if (OverheatFiring || BurnOut)
                SpinSpeed = MinSpin + OverheatHeat * HeatSpin;
            else if (SawFiring)
                SpinSpeed = MinSpin + SawHeat * HeatSpin;
            else
                SpinSpeed = Mathf.MoveTowards(SpinSpeed, 0, SpinDeceleration * dt);

            // Pitch is SpinSpeed / 750: 250 gives about 0.33, full heat (2500) about 3.33. Winding
            // down at 1000 per second, full spin stops after 2.5 seconds and the loop ends.
            if (SpinSpeed > 0)
            {
                ModSounds.StartLoop(ModSounds.NailgunSpin, gameObject);
                // Pitch follows the spin speed.
                ModSounds.SetLoop(ModSounds.NailgunSpin, gameObject, 1f, SpinSpeed / 1500f * 2f);
            }
            else
                ModSounds.StopLoop(ModSounds.NailgunSpin, gameObject);

            // Magnets recharge up to the capacity minus the magnets still placed.
            float magnetLimit = MagnetCapacity - V1Magnet.CountOwnedBy(gameObject);
            // With capacity 3 and 2 magnets placed, charge climbs toward 1 at 3 per second; a
            // charge already above the limit is left as is.
            if (MagnetCharge < magnetLimit)
                MagnetCharge = Mathf.MoveTowards(MagnetCharge, magnetLimit, MagnetRechargePerSecond * dt);
        }

        private void UpdateHeat(float dt)
        {
            // Without a weapon manager, the switch takes the default case.
            switch (_weapons ? _weapons.CurrentWeapon : V1WeaponManager.WeaponType.RevolverMarksman)
            {
                case V1WeaponManager.WeaponType.Nailgun:
                    // Full heat cools to zero in about 3.3 seconds at 0.3 per second.
                    Heat = Firing ? 1f : Mathf.MoveTowards(Heat, 0f, HeatCooling * dt);
                    break;

                case V1WeaponManager.WeaponType.SawbladeAttractor:
                    // Within SawInterval(false), 0.24 seconds of the last saw shot, Heat cools at
                    // only 0.03 per second, then at 0.2.
                    Heat = SawFiring
                        ? 1f
                        : Mathf.MoveTowards(
                            Heat,
                            0f,
                            (Time.time - LastSawShot < SawInterval(false) ? 0.03f : 0.2f) * dt);
                    break;

                case V1WeaponManager.WeaponType.NailgunOverheat:
                    // Spent sinks or burnout force fast cooling at 1 per second whether or not the
                    // gun fires.
                    if (BurnOut || HeatSinks < 1f)
                    {
                        Heat = Mathf.MoveTowards(Heat, 0f, BurnOutCooling * dt);
                        if (BurnOut && Heat <= 0f)
                            BurnOut = false;
                    }
                    else if (OverheatFiring)
                        Heat = Mathf.MoveTowards(Heat, 1f, HeatUpRate * dt);
                    else
                        Heat = Mathf.MoveTowards(Heat, 0f, HeatCooling * dt);
                    break;

                case V1WeaponManager.WeaponType.SawbladeOverheat:
                    // While SawFiring with a full sink, Heat is not changed here.
                    if (SawHeatSinks < MaxSawHeatSinks)
                        // Without its heat sink the gauge cools at a fixed rate.
                        Heat = Mathf.MoveTowards(Heat, 0f, 1f * dt);
                    else if (!SawFiring)
                        Heat = Mathf.MoveTowards(Heat, 0f, (Time.time - LastSawShot < SawInterval(true) ? 0.03f : 0.2f) * dt);
                    break;

                default:
                    Heat = Mathf.MoveTowards(Heat, 0f, HeatCooling * dt);
                    break;
            }
        }

        public void Refill()
        {
            Ammo = MaxAmmo;
            HeatSinks = HeatSinkCapacity;
            Saws = MaxSaws;
            SawHeatSinks = SawHeatSinkCapacity;
            // Placed magnets still count against capacity, as in Update.
            MagnetCharge = MagnetCapacity - V1Magnet.CountOwnedBy(gameObject);
        }

        /// <summary>
        /// 2 with no bonus stock.
        /// </summary>
        public float HeatSinkCapacity => MaxHeatSinks + BonusCharges;

        /// <summary>The character's skill-icon charges bonus (secondary stock), 0 by default.</summary>
        public int BonusCharges => _body && _body.skillLocator && _body.skillLocator.secondary
            ? _body.skillLocator.secondary.bonusStockFromBody
            : 0;
        /// <summary>
        /// 3 with no bonus stock.
        /// </summary>
        public int MagnetCapacity => MaxMagnets + BonusCharges;
    }
}
