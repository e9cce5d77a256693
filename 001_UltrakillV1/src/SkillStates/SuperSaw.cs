/*
 * Fires the charged secondary saw on the owner's side. It reads and then clears the heat stored on
 * V1Nailgun. It spends one heat sink, which sets how many times each saw hit repeats, and launches
 * a heated V1Sawblade. It then holds the skill state for a short fixed time before going back to
 * main.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    public class SuperSaw : BaseSkillState
    {
        public const float DamageCoefficient = 2.5f;
        public const float Hits = 20.9f;
        public const float Duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority spends heat and spawns the blade. Other copies of the state just
            // wait out the duration.
            if (!isAuthority) return;

            V1Nailgun nail = GetComponent<V1Nailgun>();
            // With no nailgun, no whole heat sink left, or almost no heat, the skill plays a swap
            // sound as a dry-fire cue and fires nothing.
            if (!nail || nail.SawHeatSinks < 1f || nail.SawHeat < 0.1f)
            {
                ModSounds.Play(ModSounds.WeaponSwap, gameObject, 0.7f, 1f);
                return;
            }

            // Heat scales the multi-hit count: SawHeat 1.0 gives 3 and 0.4 gives 1.
            int multi = Mathf.RoundToInt(nail.SawHeat * 3f);
            nail.SawHeatSinks -= 1f;
            nail.SawHeat = 0f;
            // The heat is read into multi before it is reset here, so this order must stay.
            nail.LastSawShot = Time.time;

            ModSounds.Play(ModSounds.SawFire, gameObject, 0.8f, 1.3f);
            V1ViewmodelController.TryTrigger(gameObject, "SuperShoot");
            V1ViewmodelController.TryUltrakillMuzzleFlash(gameObject, ModAssets.UkSawMuzzle2Template, 0.8f, 1f, true, 0.12f);
            AddRecoil(-1.5f, -2f, -0.5f, 0.5f);

            Ray ray = GetAimRay();
            StartAimMode(ray, 2f);

            Vector3 spawnPos = ray.origin + ray.direction * 0.52f;
            // If world geometry is within the 0.52 offset, the blade spawns at the aim origin so
            // it does not start past a wall.
            if (Physics.Raycast(ray, 0.52f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) spawnPos = ray.origin;

            GameObject template = ModAssets.UkSawHeatedTemplate ? ModAssets.UkSawHeatedTemplate : ModAssets.UkSawOverheatTemplate;

            V1Sawblade blade = V1Sawblade.Spawn(
                gameObject,
                template,
                spawnPos,
                ray.direction * 104f,
                RollCrit(),
                DamageCoefficient);
            blade.HitAmount = Hits;
            // Low heat can round to zero (0.1 × 3 = 0.3 gives 0), so this keeps at least one hit.
            blade.MultiHitAmount = Mathf.Max(1, multi);
            blade.BounceToSurfaceNormal = true;
            blade.Heated = true;
            blade.Source = DamageSource.Secondary;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
