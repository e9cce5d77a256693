using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    // The two rocket launcher variants share the primary rocket and differ in the secondary:
    //
    //   Freeze — tap toggles a freeze of every owned rocket in flight, drawing on a pool of
    //     freeze time. The freeze ends on a second tap or when the pool runs dry. It also
    //     ends shortly after no owned rocket is left.
    //   Cannonball — hold to wind up a cannonball for up to 1 s. It fires on release, and
    //     each shot spends one cannonball charge.
    public class V1RocketLauncher : MonoBehaviour
    {
        public const float RateOfFire = 1f;
        public const float MinCooldownOnEquip = 0.25f;
        public const float MaxFreezeTime = 5f;
        public const float CannonballRechargePerSecond = 0.125f;

        // Grace after the last owned rocket is gone before a freeze releases on its own.
        public const float AutoUnfreezeDelay = 0.5f;

        // A secondary press already held when the launcher comes into hand can't wind up
        // the cannon during this window.
        public const float EquipGrace = 0.25f;

        // Angle of the two extra rockets fired with the extra-missile item.
        public const float IcbmSpread = 10f;

        public float Cooldown;
        public bool Frozen { get; private set; }
        public float CannonWindup { get; private set; }

        // Freeze time and cannonball charges recharge while unused.
        public float FreezeTime = MaxFreezeTime;
        public float CannonballCharge = 1f;
        public bool CanFire => Cooldown <= 0f;

        // Bonus secondary stocks raise both pool caps.
        public int BonusCharges =>
            _body && _body.skillLocator && _body.skillLocator.secondary
                ? _body.skillLocator.secondary.bonusStockFromBody
                : 0;
        public float FreezeCapacity => MaxFreezeTime * (1 + BonusCharges);
        public int CannonballCapacity => 1 + BonusCharges;

        private CharacterBody _body;
        private V1WeaponManager _weapons;
        private bool _canAutoUnfreeze;
        private float _idleFrozenSince;

        // Equip-time state: a secondary already held at equip holds back the cannon windup,
        // and the last seen pool values drive the charge cues.
        private float _lastKnownFreeze = MaxFreezeTime;
        private float _lastKnownCannonball = 1f;
        private float _equippedAt = -10f;
        private bool _secondaryHeldAtEquip;
        private bool _wasInHand;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _weapons = GetComponent<V1WeaponManager>();
        }

        // Looping sounds stop when the component is disabled.
        private void OnDisable()
        {
            SetTicking(false);
            SetChargeSound(false);
        }

        private bool _previousSecondary;

        private void Update()
        {
            // Pools, cooldown and input run only where this body has effective authority.
            if (!_body || !_body.hasEffectiveAuthority) return;

            var dt = Time.deltaTime;
            // A secondary cooldown scale of 0.5 doubles recharge speed. The scale is floored at
            // 0.05, so recharge is at most 20 times faster.
            var rechargeDt = dt / RechargeScale();
            if (Cooldown > 0f)
            {
                // Attack speed is floored at 0.1 so the cooldown always drains. At attack speed 2,
                // a 1 s cooldown lasts 0.5 s.
                Cooldown = Mathf.MoveTowards(
                    Cooldown,
                    0f,
                    dt * Mathf.Max(0.1f, _body.attackSpeed));
            }

            if (CannonballCharge < CannonballCapacity)
            {
                // At scale 1 one charge takes 8 s (0.125 per second).
                CannonballCharge = Mathf.MoveTowards(
                    CannonballCharge,
                    CannonballCapacity,
                    rechargeDt * CannonballRechargePerSecond);
            }

            // While frozen the pool drains one second per second. Otherwise it refills at half the
            // recharge rate, so an empty 5 s pool refills in 10 s at scale 1.
            FreezeTime = Mathf.MoveTowards(
                FreezeTime,
                Frozen ? 0f : FreezeCapacity,
                Frozen ? dt : rechargeDt / 2f);
            if (Frozen)
            {
                // Pitch falls from 1 toward 0.75 as the pool empties.
                ModSounds.SetLoop(
                    ModSounds.RocketTickLoop,
                    gameObject,
                    1f,
                    Mathf.Lerp(0.75f, 1f, FreezeTime / FreezeCapacity));

                // The freeze pool is shared by all frozen rockets; an empty pool releases them.
                if (FreezeTime <= 0f)
                {
                    Unfreeze();
                }
            }

            // Release the freeze once no owned rocket has been in flight for the grace delay.
            if (Frozen)
            {
                int rockets = V1Rocket.CountOwnedBy(gameObject);
                if (rockets > 0)
                {
                    // Auto-release arms only after an owned rocket has been seen during this
                    // freeze. A freeze begun with no rockets lasts until a tap or an empty pool.
                    _canAutoUnfreeze = true;
                    _idleFrozenSince = Time.time;
                }

                if (_canAutoUnfreeze && rockets == 0 && Time.time - _idleFrozenSince > AutoUnfreezeDelay)
                {
                    Unfreeze();
                }
            }

            bool freezeInHand = InHand(V1WeaponManager.WeaponType.RocketFreeze);
            bool cannonInHand = InHand(V1WeaponManager.WeaponType.RocketCannonball);
            var inHand = freezeInHand || cannonInHand;
            // The button reads as released while shopping or paused. Closing either with it held
            // therefore counts as a fresh tap.
            bool secondaryDown = _body.inputBank
                && _body.inputBank.skill2.down
                && !V1WeaponTerminal.IsShopping(_body)
                && !PauseManager.isPaused;
            bool secondaryTapped = secondaryDown && !_previousSecondary;
            _previousSecondary = secondaryDown;

            // Fresh equip: a minimum cooldown, the equip time, whether the secondary was
            // already held, and the pool values the charge cues start from.
            if (inHand && !_wasInHand)
            {
                // Max keeps a longer cooldown that is still running.
                Cooldown = Mathf.Max(Cooldown, MinCooldownOnEquip);
                _equippedAt = Time.time;
                _secondaryHeldAtEquip = secondaryDown;
                _lastKnownFreeze = FreezeTime;
                _lastKnownCannonball = CannonballCharge;
            }
            // Stowing cancels the machinery: a cannon windup is lost (no shot into the air).
            if (!inHand && _wasInHand)
            {
                CancelWindup();
            }

            _wasInHand = inHand;
            // Cleared on release, so only the press carried over from equip is held back.
            if (!secondaryDown) _secondaryHeldAtEquip = false;

            if (freezeInHand)
            {
                // Tap toggles the freeze.
                if (secondaryTapped && FreezeTime > 0f)
                {
                    if (Frozen) Unfreeze();
                    else Freeze();
                }

                // A rising cue each time the freeze pool passes a quarter mark.
                int q = QuarterReached(FreezeTime / MaxFreezeTime,
                                       _lastKnownFreeze / MaxFreezeTime);
                if (q > 0)
                {
                    ModSounds.Play(
                        ModSounds.RocketWindup,
                        gameObject,
                        0.60f + q * 0.10f);
                }
                _lastKnownFreeze = FreezeTime;
            }
            else if (cannonInHand)
            {
                // Counted in whole charges: quarter marks at half volume, each completed charge at
                // full volume, pitch 1.7 to 2.0.
                int q = QuarterReached(CannonballCharge, _lastKnownCannonball);
                if (q > 0)
                {
                    ModSounds.Play(
                        ModSounds.RocketWindup,
                        gameObject,
                        1.60f + q * 0.10f,
                        q < 4 ? 0.5f : 1f);
                }
                _lastKnownCannonball = CannonballCharge;
                UpdateCannon(secondaryDown, dt);
            }
        }

        // Which quarter mark (1-4) of a bar the value reached since the last observed value;
        // 0 when no new mark was reached.
        private static int QuarterReached(float now, float last)
        {
            // The small epsilon lets a value a hair under a mark still count, e.g. 0.2499999 gives
            // step 1. Only rising values play a cue, so a draining pool stays silent.
            var steps = Mathf.FloorToInt(now * 4f + 0.0001f);
            if (steps <= Mathf.FloorToInt(last * 4f + 0.0001f) || steps <= 0)
            {
                return 0;
            }

            // 1.5 charges gives step 6, so mark 2; 2.0 gives step 8, so mark 4.
            var seg = steps % 4;
            return seg == 0 ? 4 : seg;
        }

        private float RechargeScale()
        {
            var skill = _body.skillLocator ? _body.skillLocator.secondary : null;

            // Recharge follows the secondary skill's cooldown scale (cooldown-reduction items).
            return skill ? Mathf.Max(0.05f, skill.cooldownScale) : 1f;
        }

        private void UpdateCannon(bool secondary, float dt)
        {
            // Holding the secondary winds up the cannon while a charge is available; a hold
            // carried over from equip is ignored for the grace period. Letting go fires.
            var graced = _secondaryHeldAtEquip && Time.time - _equippedAt < EquipGrace;
            // The windup reaches 1 after one second of holding. Release, or losing the charge,
            // takes the else branch and fires.
            if (secondary && !graced && CannonballCharge >= 1f)
            {
                SetChargeSound(true);
                CannonWindup = Mathf.MoveTowards(CannonWindup, 1f, dt);
                // Hum pitch climbs from 0.5 to 1.5 with the windup.
                ModSounds.SetLoop(ModSounds.CannonChargeLoop, gameObject, 1f,
                                 CannonWindup + 0.5f);
            }
            else if (CannonWindup > 0f)
            {
                SetChargeSound(false);
                ShootCannonball();
                CannonballCharge = Mathf.Max(0f, CannonballCharge - 1f);
                // Later recharge cues count up from the spent value.
                _lastKnownCannonball = CannonballCharge;
            }
        }

        // Drops a windup without firing.
        private void CancelWindup()
        {
            CannonWindup = 0f;
            SetChargeSound(false);
        }

        // The cannon charge hum loops for the whole windup.
        private bool _charging;

        private void SetChargeSound(bool on)
        {
            // Only a change starts or stops the loop, so calling this every frame doesn't restart
            // it.
            if (on == _charging) return;
            _charging = on;
            if (on)
            {
                ModSounds.StartLoop(ModSounds.CannonChargeLoop, gameObject);
            }
            else
            {
                ModSounds.StopLoop(ModSounds.CannonChargeLoop, gameObject);
            }
        }

        private bool _ticking;

        private void SetTicking(bool on)
        {
            if (on == _ticking) return;
            _ticking = on;
            if (on)
            {
                ModSounds.StartLoop(ModSounds.RocketTickLoop, gameObject);
            }
            else
            {
                ModSounds.StopLoop(ModSounds.RocketTickLoop, gameObject);
            }
        }

        private void ShootCannonball()
        {
            var charge = CannonWindup;
            CannonWindup = 0f;
            ModSounds.Play(
                ModSounds.RocketFire,
                gameObject,
                Random.Range(0.6f, 0.8f)); // lower-pitched than the rocket shot
            FireEffects(0.75f);
            Cooldown = RateOfFire;

            var aimRay = AimRay();
            var usedOrigin = aimRay.origin + aimRay.direction * 0.52f;
            // Spawns 0.52 ahead of the aim origin unless a wall lies within that distance.
            if (Physics.Raycast(aimRay, 0.52f, LayerIndex.world.mask,
                                QueryTriggerInteraction.Ignore))
            {
                usedOrigin = aimRay.origin; // flush against a wall: no spawning inside it
            }

            // The windup sets the launch speed; a shorter windup carries more of the
            // player's own velocity.
            var playerVelocity = _body.characterMotor ? _body.characterMotor.velocity : Vector3.zero;
            // At full windup the launch is 150 × 0.52 = 78 along the aim with none of the player's
            // velocity. At windup 0.05 it is max(15, 7.5) × 0.52 = 7.8, plus 95% of the player's
            // velocity.
            var shootVelocity =
                (1f - charge) * playerVelocity + aimRay.direction * (Mathf.Max(15f, charge * 150f) * 0.52f);

            V1Cannonball.Spawn(gameObject, usedOrigin, shootVelocity, _body.RollCrit());
        }

        public void ShootRocket()
        {
            // Firing a rocket drops any windup in progress without a shot.
            if (CannonWindup > 0f) CancelWindup();
            ModSounds.Play(
                ModSounds.RocketFire,
                gameObject,
                Random.Range(0.9f, 1.1f));
            FireEffects(0.75f);
            Cooldown = RateOfFire;

            var aimRay = AimRay();
            bool crit = _body.RollCrit();

            // With the extra-missile item, two more rockets fly out to either side of the
            // aim; all three carry the item's damage multiplier.
            int mm = _body.inventory ? _body.inventory.GetItemCountEffective(DLC1Content.Items.MoreMissile) : 0;
            float mmMult = MissileUtils.GetMoreMissileDamageMultiplier(mm);
            var center = V1Rocket.Spawn(gameObject, aimRay.origin, aimRay.direction, crit);
            center.DamageMultiplier = mmMult;
            if (mm > 0)
            {
                // This axis is the aim's own up direction, so rotating about it spreads the side
                // rockets left and right of the aim.
                var pivot = Vector3.Cross(
                    Vector3.Cross(aimRay.direction, Vector3.up),
                    aimRay.direction).normalized;
                // Aiming straight up or down makes the cross products zero; the fixed axis stands
                // in.
                if (pivot.sqrMagnitude < 0.01f) pivot = Vector3.forward;
                foreach (var deg in new[] { -IcbmSpread, IcbmSpread })
                {
                    var dir = Quaternion.AngleAxis(deg, pivot) * aimRay.direction;
                    var r = V1Rocket.Spawn(gameObject, aimRay.origin, dir, crit);
                    r.DamageMultiplier = mmMult;
                }
            }
        }

        private Ray AimRay()
        {
            var ib = _body.inputBank;
            return ib ? ib.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        private void FireEffects(float shake)
        {
            V1ViewmodelController.TryTrigger(gameObject, "Fire");
            V1ViewmodelController.TryUltrakillMuzzleFlash(
                gameObject,
                ModAssets.UkRocketMuzzleTemplate,
                1f, 1f, true, 0.15f);
            V1CameraShake.Shake(gameObject, shake);
        }

        public void Freeze() // locks every in-flight rocket
        {
            if (Frozen) return;
            Frozen = true;
            // Each freeze re-arms auto-release from scratch.
            _canAutoUnfreeze = false;
            _idleFrozenSince = Time.time;
            ModSounds.Play(ModSounds.RocketFreeze, gameObject);
            SetTicking(true);
            V1Rocket.SetFrozen(gameObject, true);
        }

        public void Unfreeze() // releases them
        {
            if (!Frozen) return;
            Frozen = false;
            _canAutoUnfreeze = false;
            ModSounds.Play(ModSounds.RocketUnfreeze, gameObject);
            SetTicking(false);
            V1Rocket.SetFrozen(gameObject, false);
        }

        // Restarts the wait before a freeze releases on its own.
        public void RocketGone()
        {
            _idleFrozenSince = Time.time;
        }

        private bool InHand(V1WeaponManager.WeaponType variant)
        {
            return _weapons && _weapons.CurrentWeapon == variant;
        }
    }
}
