/*
 * Fires nails continuously while the skill key is held, as the primary attack of the nailgun. On
 * authority a timer spends nails at a base interval of 0.04 s, divided by attack speed, and each
 * nail uses one unit of V1Nailgun ammo. When ammo drops below 1, fail clicks play at twice the
 * interval instead. The Firing flag on the nailgun is set on entry and cleared on exit.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Nailgun primary: fires nails while held; out of ammo it plays a fail click at a slower rate.
    /// </summary>
    public class NailgunFire : BaseSkillState
    {
        /// <summary>
        /// Full spread angle in degrees, of which a third is used as the per-axis limit.
        /// </summary>
        public const float UkSpread = 10f;
        /// <summary>
        /// Distance ahead of the aim origin at which nails spawn; NailgunOverheatFire reuses this
        /// value.
        /// </summary>
        public const float SpawnDistance = 0.52f;

        private V1Nailgun _nailgun;
        private float _timer;
        /// <summary>
        /// The first empty click plays at pitch 1 and later consecutive ones at 0.7; any shot that
        /// fires clears it again.
        /// </summary>
        private bool _wasEmpty;

        public override void OnEnter()
        {
            base.OnEnter();
            _nailgun = GetComponent<V1Nailgun>();
            if (_nailgun) _nailgun.Firing = true;
            _timer = 0f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(1f, false);
            if (!isAuthority) return;

            if (!IsKeyDownAuthority()) { outer.SetNextStateToMain(); return; }

            // At attack speed 2 the interval is 0.02 s; the 0.1 floor limits the slowest interval
            // to 0.4 s.
            float interval = 0.04f / Mathf.Max(0.1f, attackSpeedStat);
            _timer -= Time.fixedDeltaTime;
            // The loop can fire several nails in a single tick when the interval is shorter than
            // the fixed step, and the leftover time carries over in _timer.
            while (_timer <= 0f)
            {
                if (_nailgun && _nailgun.Ammo < 1f)
                {
                    // No ammo: fail click at half the fire rate.
                    ModSounds.Play(ModSounds.WeaponSwap, gameObject, _wasEmpty ? 0.7f : 1f, 1f);
                    _wasEmpty = true;
                    _timer += interval * 2f;
                }
                else
                {
                    _wasEmpty = false;
                    FireNail();
                    _timer += interval;
                }
            }
        }

        private void FireNail()
        {
            if (_nailgun) { _nailgun.Ammo--; _nailgun.RecordShot(); }

            ModSounds.Play(ModSounds.NailgunFire, gameObject, UnityEngine.Random.Range(0.95f, 1.05f), 1f);
            V1ViewmodelController.TryTrigger(gameObject, "Fire");
            V1ViewmodelController.TryNailgunMuzzleFlash(gameObject, ModAssets.UkNailgunMuzzleTemplate, false);

            Ray aimRay = GetAimRay();
            // Random spread of up to a third of UkSpread degrees on both axes.
            float maxAngle = UkSpread / 3f;
            Quaternion spread = Quaternion.Euler(
                UnityEngine.Random.Range(-maxAngle, maxAngle),
                UnityEngine.Random.Range(-maxAngle, maxAngle),
                0);
            Vector3 dir = (Util.QuaternionSafeLookRotation(aimRay.direction) * spread) * Vector3.forward;

            Vector3 spawnPos = aimRay.origin + aimRay.direction * SpawnDistance;
            // When a wall is closer than SpawnDistance, the nail spawns at the aim origin so that
            // it does not appear beyond the wall.
            if (Physics.Raycast(aimRay, SpawnDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                spawnPos = aimRay.origin;

            // Nails travel at 104 units per second along the spread direction.
            V1Nail.Spawn(gameObject, spawnPos, dir * 104f, RollCrit(), 0.2625f, false);
        }

        public override void OnExit()
        {
            if (_nailgun) _nailgun.Firing = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
