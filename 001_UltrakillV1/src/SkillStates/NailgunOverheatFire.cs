/*
 * Rapid nail fire that NailgunHeatsink enters after a successful burn-out. On authority, nails
 * fire on a timer whose interval is V1Nailgun.OverheatInterval divided by attack speed. Firing
 * continues while skill1 is held or while BurnOut is set. OverheatFiring mirrors held fire outside
 * burn-out and is cleared on exit. During burn-out the nails get pitch 2, a wider cone, the
 * alternate muzzle flash and the burning flag. The state can then be interrupted only at Death
 * priority.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    public class NailgunOverheatFire : BaseSkillState
    {
        public const float UkSpread = 20f;
        /// <summary>
        /// Damage coefficient passed with each overheat nail.
        /// </summary>
        public const float DamageCoefficient = 0.23689024f;

        private V1Nailgun _nailgun;
        private float _timer;

        public override void OnEnter()
        {
            base.OnEnter();
            _nailgun = GetComponent<V1Nailgun>();
            _timer = 0f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(1f, false);
            if (!isAuthority || !_nailgun) return;

            // Keep firing while skill1 is held or while burning out.
            bool keyDown = inputBank && inputBank.skill1.down;
            // This stays false during burn-out even while the key is held.
            _nailgun.OverheatFiring = keyDown && !_nailgun.BurnOut;

            // Releasing the key ends the state only after burn-out is over; during burn-out, nails
            // keep firing with no input.
            if (!keyDown && !_nailgun.BurnOut)
            {
                outer.SetNextStateToMain();
                return;
            }

            _timer -= Time.fixedDeltaTime;
            while (_timer <= 0f)
            {
                FireNail();
                // The 0.1 floor on attack speed caps the interval at ten times OverheatInterval.
                _timer += _nailgun.OverheatInterval / Mathf.Max(0.1f, attackSpeedStat);
            }
        }

        private void FireNail()
        {
            _nailgun.RecordShot();

            bool burning = _nailgun.BurnOut;
            // With fewer than one heat sink outside burn-out, the shot plays at pitch 0.75 and
            // volume 0.4.
            bool empty = _nailgun.HeatSinks < 1f && !burning;
            float pitch = burning ? 2f : (empty ? 0.75f : UnityEngine.Random.Range(0.95f, 1.05f));
            ModSounds.Play(ModSounds.NailgunFire, gameObject, pitch, empty ? 0.4f : 1f);
            V1ViewmodelController.TryTrigger(gameObject, "Fire");
            // Falls back to the normal muzzle template when the alternate one is missing, and
            // passes true only when the alternate is actually used.
            GameObject muzzle = burning && ModAssets.UkNailgunMuzzle2Template != null
                ? ModAssets.UkNailgunMuzzle2Template
                : ModAssets.UkNailgunMuzzleTemplate;
            V1ViewmodelController.TryNailgunMuzzleFlash(gameObject, muzzle, burning && muzzle == ModAssets.UkNailgunMuzzle2Template);

            Ray aimRay = GetAimRay();
            // The burning cone is twice the normal one.
            float maxAngle = (burning ? 40f : UkSpread) / 3f;
            Quaternion spread = Quaternion.Euler(
                UnityEngine.Random.Range(-maxAngle, maxAngle), 
                UnityEngine.Random.Range(-maxAngle, maxAngle), 
                0);
            Vector3 dir = (Util.QuaternionSafeLookRotation(aimRay.direction) * spread) * Vector3.forward;

            Vector3 spawnPos = aimRay.origin + aimRay.direction * NailgunFire.SpawnDistance;
            if (Physics.Raycast(aimRay, NailgunFire.SpawnDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                spawnPos = aimRay.origin;

            V1Nail.Spawn(gameObject, spawnPos, dir * 104f, RollCrit(), DamageCoefficient, burning);
        }

        public override void OnExit()
        {
            if (_nailgun) _nailgun.OverheatFiring = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority during burn-out keeps ordinary skill inputs from cutting the state
            // short.
            return _nailgun && _nailgun.BurnOut ? InterruptPriority.Death : InterruptPriority.Skill;
        }
    }
}
