/*
 * Charges a piercing shot while the key is held. Each tick computes charge as fixedAge over the
 * attack-speed-scaled duration, clamped to 0..1. The authority publishes it to V1WeaponManager,
 * and the viewmodel receives it on every instance. The same value drives the volume and pitch of
 * the charge loop, and a cue plays once when full. On release the authority moves to
 * RevolverPiercerFire with IsCharged at full charge, or back to main if short. OnExit stops the
 * loop and resets both charge values.
 */
using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Revolver hold: charge a piercing shot; releasing at full charge fires it.
    /// </summary>
    public class RevolverPiercerCharge : BaseSkillState
    {
        /// <summary>
        /// About 0.571 s at attack speed 1, or about 0.286 s at attack speed 2.
        /// </summary>
        public static float BaseChargeDuration = 0.5714286f;

        private float _chargeDuration;
        private bool _fullyCharged;
        private V1WeaponManager _weaponManager;
        private V1ViewmodelController _viewmodel;

        private const float MinLoopPitch = 0.05f;

        public override void OnEnter()
        {
            base.OnEnter();
            _chargeDuration = BaseChargeDuration / attackSpeedStat;
            _weaponManager = GetComponent<V1WeaponManager>();
            _viewmodel = GetComponent<V1ViewmodelController>();

            ModSounds.StartLoop(ModSounds.PiercerChargeLoop, gameObject);
            // The loop starts at a very low pitch; the floor of 0.05 keeps it from reaching
            // pitch 0.
            ModSounds.SetLoop(ModSounds.PiercerChargeLoop, gameObject, 0.25f, MinLoopPitch);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(2f, false);

            float charge = Mathf.Clamp01(fixedAge / _chargeDuration);
            if (isAuthority && _weaponManager) _weaponManager.PiercerCharge = charge;
            if (_viewmodel) _viewmodel.SetCharge(charge);

            // At charge 0.5 this gives 0.5 and 0.25; at charge 0 the pitch sits at the 0.05 floor,
            // and at full charge the values are 0.75 and 0.5.
            ModSounds.SetLoop(ModSounds.PiercerChargeLoop, gameObject, 0.25f + charge * 0.5f, Mathf.Max(MinLoopPitch, charge * 0.5f));

            // _fullyCharged latches so the charged cue plays only once per hold.
            if (!_fullyCharged && fixedAge >= _chargeDuration)
            {
                _fullyCharged = true;
                ModSounds.Play(ModSounds.PiercerCharged, gameObject, 1f, 1f);
            }

            // Releasing before full charge ends with no shot.
            if (isAuthority && !IsKeyDownAuthority())
            {
                if (_fullyCharged)
                {
                    outer.SetNextState(new RevolverPiercerFire { IsCharged = true });
                }
                else
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            ModSounds.StopLoop(ModSounds.PiercerChargeLoop, gameObject);
            if (_weaponManager) _weaponManager.PiercerCharge = 0f;
            // -1 lies outside the 0..1 charge range, marking that no charge is in progress.
            if (_viewmodel) _viewmodel.SetCharge(-1f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
