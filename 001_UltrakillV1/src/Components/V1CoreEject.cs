using RoR2;
using RoR2.Projectile;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The Core Eject core. ModAssets strips the grenade's explosion, so the core detonates itself:
    /// on its first collision, or as a super explosion (2x damage and radius) when a shot finds it
    /// through V1Explosive. The server detonates; a client's shot reaches it through
    /// V1Explosions.RequestCoreDetonation.
    /// </summary>
    public class V1CoreEject : V1Explosive
    {
        public const float SuperMultiplier = 2f;

        private ProjectileController _controller;
        private ProjectileDamage _damage;
        private bool _detonated;

        private void Awake()
        {
            _controller = GetComponent<ProjectileController>();
            _damage = GetComponent<ProjectileDamage>();
        }

        public override bool Targetable => !_detonated;

        public override void Detonate(GameObject attacker, Hit hit)
        {
            V1Explosions.RequestCoreDetonation(this, attacker);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (NetworkServer.active)
                Detonate(false, null);
        }

        /// <summary>
        /// A core detonated by a shot explodes for its shooter; one that hit something, for its owner.
        /// </summary>
        public void Detonate(bool super, GameObject attacker)
        {
            if (_detonated)
                return;
            _detonated = true;

            if (!attacker)
                attacker = _controller ? _controller.owner : null;
            float multiplier = super ? SuperMultiplier : 1f;
            V1Explosions.RequestExplosion(attacker, transform.position,
                V1Explosions.RadiusForUkSize(V1Explosions.UkCoreExplosionSize) * multiplier,
                (_damage ? _damage.damage : 0f) * multiplier, _damage && _damage.crit, super,
                V1Explosions.CoreSelfDamageFraction, DamageSource.Secondary);
            Destroy(gameObject);
        }
    }
}
