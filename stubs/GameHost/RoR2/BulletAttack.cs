// Stand-in for the game (RoR2): BulletAttack keeps a shot's data; Fire runs its On.* hook chain (the shot itself has no physics to hit here).
using UnityEngine;

namespace RoR2
{
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public HurtBox hitHurtBox;
            public bool isSniperHit;
        }

        public delegate bool FilterCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate void ModifyOutgoingDamageCallback(BulletAttack bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo);

        public static readonly LayerMask defaultStopperMask = LayerIndex.CommonMasks.bullet;

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread;
        public float maxSpread;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float force;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public float radius;
        public float maxDistance = 200f;
        public bool smartCollision;
        public LayerMask stopperMask = defaultStopperMask;
        public GameObject tracerEffectPrefab;
        public GameObject hitEffectPrefab;
        public string muzzleName = "";
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public bool sniper;
        public FilterCallback filterCallback;
        public HitCallback hitCallback = defaultHitCallback;
        public ModifyOutgoingDamageCallback modifyOutgoingDamageCallback;
        public float trajectoryAimAssistMultiplier = 0.75f;

        // A hit on a hurt box damages its HealthComponent and tells the GlobalEventManager; true stops the bullet.
        public static readonly HitCallback defaultHitCallback = (BulletAttack bulletAttack, ref BulletHit hitInfo) =>
        {
            HealthComponent health = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (!health) return true;
            var damageInfo = new DamageInfo
            {
                damage = bulletAttack.damage,
                crit = bulletAttack.isCrit,
                attacker = bulletAttack.owner,
                inflictor = bulletAttack.weapon,
                position = hitInfo.point,
                force = hitInfo.direction * bulletAttack.force,
                procChainMask = bulletAttack.procChainMask,
                procCoefficient = bulletAttack.procCoefficient,
                damageType = bulletAttack.damageType,
                damageColorIndex = bulletAttack.damageColorIndex
            };
            bulletAttack.modifyOutgoingDamageCallback?.Invoke(bulletAttack, ref hitInfo, damageInfo);
            health.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, health.gameObject);
            return false;
        };

        /// <summary>
        /// The body after the hooks is empty, so no ray is cast and no callback or effect runs,
        /// where the game traces each bullet and calls hitCallback on what it hits; damage happens
        /// only if a hook or caller invokes defaultHitCallback itself.
        /// </summary>
        public void Fire() => On.RoR2.BulletAttack.ChainFire(s => { })(this);
    }
}
