// Stand-in for the game (RoR2.Projectile): a projectile's parts (controller, flight, damage, explosions, ghost, targeting) keeping their settings.
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2.Projectile
{
    public class ProjectileController : NetworkBehaviour
    {
        public GameObject ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress = new AssetReferenceT<GameObject>(string.Empty);
        public Collider[] myColliders = new Collider[0];
        public GameObject owner { get; private set; }
        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        public void SetOwner(GameObject newOwner)
        {
            owner = newOwner;
            TeamFilter filter = teamFilter;
            if (filter) filter.teamIndex = TeamComponent.GetObjectTeam(newOwner);
        }

        /// <summary>
        /// The body is empty here, so owner collisions are not ignored, while the game makes the
        /// projectile's colliders skip the owner's.
        /// </summary>
        public void IgnoreCollisionsWithOwner(bool shouldIgnore) { }
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float lifetime = 5f;
        public GameObject lifetimeExpiredEffect;
        public float desiredForwardSpeed;
        public bool updateAfterFiring;
        public bool enableVelocityOverLifetime;
        public bool oscillate;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileExplosion : MonoBehaviour
    {
    }

    public class ProjectileImpactExplosion : ProjectileExplosion
    {
        public GameObject impactEffect;
        public float lifetime;
        public NetworkSoundEventDef lifetimeExpiredSound;
        public float offsetForLifetimeExpiredSound;
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public ProjectileController projectileController => GetComponent<ProjectileController>();
        public ProjectileDamage projectileDamage => GetComponent<ProjectileDamage>();

        /// <summary>
        /// The body is empty here, while the game refreshes its overlap attack from the
        /// projectile's damage and owner.
        /// </summary>
        public void UpdateAttackValues() { }
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
    }
}
