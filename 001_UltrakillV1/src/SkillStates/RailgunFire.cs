/*
 * Fires a railgun shot. The authority first consumes a shot from V1Railgun, receiving a charge
 * boost, and returns to main if none is available. Every instance plays the fire sound, notifies
 * the railgun and shows a muzzle flash. The authority then fires with damage of damageStat times
 * the configured coefficient plus the boost, adds recoil and pushes the body backward.
 */
using EntityStates;
using RoR2;
using RoR2.ExpansionManagement;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// PrimarySlow (mouse0). Fires a railgun shot, adding the charge boost to its damage,
    /// and pushes the shooter back against the shot direction.
    /// </summary>
    public class RailgunFire : BaseSkillState
    {
        public const float Duration = 0.25f;
        public const float RecoilAmplitudeY = 3f;
        public const float RecoilAmplitudeX = 1f;
        public const float SelfKnockbackForce = 200f;

        public override void OnEnter()
        {
            base.OnEnter();

            V1Railgun railgun = GetComponent<V1Railgun>();
            // Only the authority fills boost; other instances keep 0 and return before firing.
            float boost = 0f;
            if (isAuthority)
            {
                if (!railgun || !railgun.TryConsumeShot(out boost))
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }

            Util.PlaySound("Play_railgunner_m2_fire", gameObject);
            if (railgun) railgun.NotifyFired();

            // First-person flash is used only when this body is the local viewmodel body and a
            // muzzle transform exists; otherwise the MuzzleRight child is used.
            bool firstPerson = V1ViewmodelController.LocalBody == gameObject;
            Transform localMuzzle = firstPerson ? V1ViewmodelController.LocalMuzzle : null;
            if (localMuzzle)
            {
                // Skipped when aim-down-sights weight is 0.985 or more; the spawned flash is
                // destroyed after 1 s.
                if (RailgunAssets.LocalMuzzleFlash && (!railgun || railgun.AdsWeight < 0.985f))
                    Object.Destroy(Object.Instantiate(RailgunAssets.LocalMuzzleFlash, localMuzzle.position, localMuzzle.rotation), 1f);
            }
            else if (RailgunAssets.MuzzleFlash)
            {
                EffectManager.SimpleMuzzleFlash(RailgunAssets.MuzzleFlash, gameObject, "MuzzleRight", false);
            }

            if (!isAuthority) return;

            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f);

            // The boost adds flat damage: damageStat 12, coefficient 4 and boost 10 give 12 × 4 +
            // 10 = 58.
            float shotDamage = damageStat * ModConfig.RailgunDamageCoefficient.Value + boost;
            V1RailgunShot.Fire(gameObject, aimRay.origin, aimRay.direction, V1RailgunShot.MaxDistance, shotDamage, RollCrit(), true);

            // Vertical recoil falls between 3 and 4.5, horizontal between -1 and 1.
            AddRecoil(-RecoilAmplitudeY, -RecoilAmplitudeY * 1.5f, -RecoilAmplitudeX, RecoilAmplitudeX);

            if (characterMotor)
            {
                // The push of 200 runs opposite the aim, so firing downward lifts the body.
                characterMotor.ApplyForce(-SelfKnockbackForce * aimRay.direction, false, false);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= Duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
