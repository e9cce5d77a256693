/*
 * Fires the railcannon beam. Every instance plays the fire sound and viewmodel trigger, including
 * a shot the railcannon then refuses. Only the authority asks V1Railcannon to fire. A refusal ends
 * the state at once; otherwise it fires a 520-unit beam for 20 times damageStat, applies recoil,
 * and leaves after 0.5 s.
 */
using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Primary (mouse0): fire the railcannon beam.
    /// </summary>
    public class RailcannonFire : BaseSkillState
    {
        public const float DamageCoefficient = 20f;
        public const float Duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();

            ModSounds.Play(ModSounds.RailcannonFire, gameObject, 1f, 1f);
            V1ViewmodelController.TryTrigger(gameObject, "Fire");

            if (!isAuthority) return;

            V1Railcannon cannon = GetComponent<V1Railcannon>();
            if (!cannon || !cannon.TryFire())
            {
                outer.SetNextStateToMain();
                return;
            }

            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f);
            // Recoil is upward between 4 and 6 and sideways between -1 and 1.
            AddRecoil(-4f, -6f, -1f, 1f);

            V1Electricity.FireBeam(
                gameObject,
                aimRay.origin,
                aimRay.direction,
                520f,
                damageStat * DamageCoefficient,
                RollCrit(),
                true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Duration is fixed and does not scale with attack speed.
            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
