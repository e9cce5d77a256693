// Stand-in for the game (RoR2): HealthComponent keeps health and shield; TakeDamage and Heal run their On.* hook chains.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class HealthComponent : NetworkBehaviour
    {
        public struct HealthBarValues
        {
            public float curseFraction;
        }

        public float health = -1f;
        public float shield;
        public float barrier;
        public bool godMode;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : Mathf.Max(health, 1f);
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public bool alive => health > 0f;

        private void Awake()
        {
            if (health < 0f) health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.ChainTakeDamage((s, d) => s.OrigTakeDamage(d))(this, damageInfo);

        /// <summary>
        /// This stub runs on any peer and raises no damage or death events, while the game's
        /// TakeDamage returns early off the server and reports each hit through GlobalEventManager.
        /// </summary>
        private void OrigTakeDamage(DamageInfo damageInfo)
        {
            if (!alive || godMode || damageInfo == null || damageInfo.rejected) return;
            float amount = damageInfo.damage;
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (damageInfo.crit) amount *= 2f;
            float armor = body ? body.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            TakeDamageForce(damageInfo);
            float fromBarrier = Mathf.Min(barrier, amount);
            barrier -= fromBarrier;
            amount -= fromBarrier;
            float fromShield = Mathf.Min(shield, amount);
            shield -= fromShield;
            amount -= fromShield;
            health -= amount;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = 1f;
            if (health < 0f) health = 0f;
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) =>
            On.RoR2.HealthComponent.ChainHeal((s, a, p, n) => s.OrigHeal(a, p, n))(this, amount, procChainMask, nonRegen);

        private float OrigHeal(float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            return health - before;
        }

        public void TakeDamageForce(DamageInfo damageInfo, bool alwaysApply = false, bool disableAirControlUntilCollision = false) =>
            TakeDamageForce(damageInfo.force, alwaysApply, disableAirControlUntilCollision);

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor) motor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
            else if (GetComponent<Rigidbody>() is Rigidbody rb && rb) rb.AddForce(force, ForceMode.Impulse);
        }
    }
}
