using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Revolver right click: toss a coin forward if a coin charge is available,
    /// otherwise play a fail click.
    /// </summary>
    public class RevolverCoinToss : BaseSkillState
    {
        public static float BaseDuration = 0.25f;

        private float _duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 2 the toss state lasts 0.125 s.
            _duration = BaseDuration / attackSpeedStat;

            // Only the local player can consume their own coin charge and spawn the coin.
            if (isAuthority)
            {
                V1CoinCharges charges = GetComponent<V1CoinCharges>();
                // A failed consume plays only the fail click; the state still runs its full
                // duration.
                if (charges && charges.TryConsume())
                {
                    TossCoin();
                    ModSounds.Play(ModSounds.CoinToss, gameObject, 1f, 1f);
                    V1ViewmodelController.TryTrigger(gameObject, "CoinToss");
                }
                else
                {
                    ModSounds.Play(ModSounds.WeaponSwap, gameObject, 1f, 1f);
                }
            }
        }

        private void TossCoin()
        {
            // Without a coin prefab the charge is still used but no coin appears.
            if (!ModAssets.CoinPrefab) return;

            Ray aimRay = GetAimRay();
            // Spawn slightly below the aim origin, relative to the aim direction.
            Vector3 up = Quaternion.LookRotation(aimRay.direction) * Vector3.up;
            Vector3 spawnPos = aimRay.origin - up * 0.26f;
            GameObject obj = Object.Instantiate(ModAssets.CoinPrefab, spawnPos, Quaternion.identity);
            CoinController coin = obj.GetComponent<CoinController>();
            if (coin != null)
            {
                // The shooter's velocity goes to the coin so a toss while moving carries that
                // motion.
                Vector3 shooterVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                coin.Toss(gameObject, spawnPos, aimRay.direction, shooterVelocity);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (fixedAge >= _duration && isAuthority)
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
