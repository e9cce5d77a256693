// Stand-in for the game (RoR2.Projectile): ProjectileManager spawns a projectile from its prefab with the fire info's owner, damage and speed.
using UnityEngine;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public float? speedOverride;
    }

    public class ProjectileManager : MonoBehaviour
    {
        private static ProjectileManager _instance;

        // The game keeps one for its whole life; here it is made when first asked for.
        public static ProjectileManager instance
        {
            get
            {
                if (!_instance) _instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
                return _instance;
            }
        }

        /// <summary>
        /// The copy is only instantiated locally and never spawned on the network, whereas the
        /// game's manager spawns projectiles through the network server.
        /// </summary>
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            if (!fireProjectileInfo.projectilePrefab) return;
            GameObject projectile = Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.SetOwner(fireProjectileInfo.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.force = fireProjectileInfo.force;
                damage.crit = fireProjectileInfo.crit;
                damage.damageColorIndex = fireProjectileInfo.damageColorIndex;
                if (fireProjectileInfo.damageTypeOverride.HasValue) damage.damageType = fireProjectileInfo.damageTypeOverride.Value;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && fireProjectileInfo.speedOverride.HasValue) simple.desiredForwardSpeed = fireProjectileInfo.speedOverride.Value;
            ProjectileTargetComponent target = projectile.GetComponent<ProjectileTargetComponent>();
            if (target && fireProjectileInfo.target) target.target = fireProjectileInfo.target.transform;
        }
    }
}
