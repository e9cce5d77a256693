// Stand-in for the game (RoR2): BlastAttack damages the enemy bodies within its radius and reports each hit to the GlobalEventManager.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;
        public bool canRejectForce = true;

        /// <summary>
        /// Picks victims by the distance of each listed body's core position, where the game finds
        /// hurt-box colliders with a physics overlap sphere.
        /// </summary>
        public Result Fire()
        {
            var result = new Result();
            var victims = new List<HealthComponent>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                HealthComponent health = body ? body.healthComponent : null;
                if (!health || !health.alive || victims.Contains(health)) continue;
                if (body.gameObject == attacker && attackerFiltering != AttackerFiltering.AlwaysHit) continue;
                if (body.gameObject != attacker && !FriendlyFireManager.ShouldSplashHitProceed(health, teamIndex)) continue;
                float distance = Vector3.Distance(body.corePosition, position);
                if (distance > radius) continue;
                victims.Add(health);
            }
            foreach (HealthComponent health in victims)
            {
                float fraction = radius > 0f ? Mathf.Clamp01(Vector3.Distance(health.transform.position, position) / radius) : 0f;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - fraction * 0.75f
                    : falloffModel == FalloffModel.SweetSpot ? (fraction < 0.25f ? 1f : 0.5f) : 1f;
                Vector3 away = (health.transform.position - position).normalized;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    position = health.transform.position,
                    damage = baseDamage * falloff,
                    crit = crit,
                    force = away * baseForce * falloff + bonusForce,
                    procChainMask = procChainMask,
                    procCoefficient = procCoefficient,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    canRejectForce = canRejectForce
                };
                health.TakeDamage(damageInfo);
                if (GlobalEventManager.instance) GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
                result.hitCount++;
            }
            return result;
        }
    }

    public enum AttackerFiltering { Default, AlwaysHit }

    public static class FriendlyFireManager
    {
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) =>
            victim && (attackerTeamIndex == TeamIndex.None || TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeamIndex);
    }
}
