using R2API;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Blood is fuel: a hit on an enemy within BloodRange heals V1 by ULTRAKILL's amounts, counted
    /// in HP of 100 (V1HardDamage.HpUnit) and scaled by ModConfig.BloodHealMultiplier. Called on
    /// the server by BloodHealHooks after the hit has landed.
    /// </summary>
    public class V1BloodAbsorption : MonoBehaviour
    {
        public const float BloodRange = 6f;
        public const float HitHeal = 15f;
        public const float CritHeal = 30f;
        public const float PelletHeal = 3f; // shotgun pellets and explosions
        public const float NailHeal = 1f;
        public const float KillHeal = 10f;

        private CharacterBody _body;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
        }

        public void ProcessBloodHeal(DamageReport report)
        {
            HealthComponent health = _body ? _body.healthComponent : null;
            if (!health || !health.alive || !report.victimBody)
                return;
            // The blood only reaches V1 from close by.
            if ((report.victimBody.corePosition - _body.corePosition).sqrMagnitude > BloodRange * BloodRange)
                return;

            DamageInfo info = report.damageInfo;
            float amount = DamageAPI.HasModdedDamageType(info, ModDamageTypes.ShotgunBloodDamageType) ? PelletHeal
                : DamageAPI.HasModdedDamageType(info, ModDamageTypes.NailBloodDamageType) ? NailHeal
                : info.crit ? CritHeal : HitHeal;
            // The report is made after the hit, so a victim no longer alive was killed by it.
            if (report.victim && !report.victim.alive)
                amount += KillHeal;

            health.Heal(amount * V1HardDamage.HpUnit(_body) * ModConfig.BloodHealMultiplier.Value, default(ProcChainMask), true);
        }
    }
}
