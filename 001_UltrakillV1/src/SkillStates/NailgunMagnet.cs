/*
 * Throws a magnet on authority when the nailgun holds at least one magnet charge. Otherwise it
 * plays a fail click. A successful throw deducts one charge, plays the throw sound, and spawns the
 * magnet 0.52 units ahead, or at the aim origin when a wall is closer. Without a V1Nailgun
 * component the throw goes ahead with no charge check. The state lasts BaseDuration either way.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Nailgun alt-fire: throw a magnet if a magnet charge is available.
    /// </summary>
    public class NailgunMagnet : BaseSkillState
    {
        /// <summary>
        /// Fixed length that does not scale with attack speed.
        /// </summary>
        public static float BaseDuration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority) return;

            V1Nailgun nailgun = GetComponent<V1Nailgun>();
            // After the click the method returns, but FixedUpdate still ends the state once
            // BaseDuration has passed.
            if (nailgun != null && nailgun.MagnetCharge < 1f)
            {
                ModSounds.Play(ModSounds.WeaponSwap, gameObject, 0.7f, 1f);
                return;
            }
            if (nailgun != null) nailgun.MagnetCharge -= 1f;

            ModSounds.Play(ModSounds.MagnetThrow, gameObject, 1f, 1f);
            V1ViewmodelController.TryTrigger(gameObject, "Fire");

            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);

            Vector3 spawnPos = aimRay.origin + aimRay.direction * 0.52f;
            if (Physics.Raycast(aimRay, 0.52f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                spawnPos = aimRay.origin;

            V1Magnet.Throw(gameObject, spawnPos, aimRay.direction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= BaseDuration && isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
