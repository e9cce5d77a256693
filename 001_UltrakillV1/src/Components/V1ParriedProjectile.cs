using UltrakillV1.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    /// <summary>
    /// A parried projectile holds still for a brief beat and then flies back along the parry
    /// direction at twice its old speed, never slower than MinLaunchSpeed. Parried enemy shots
    /// deal 2.5x damage and always crit, and their owner is frozen for the beat. Works on any
    /// ProjectileController.
    /// </summary>
    public class V1ParriedProjectile : MonoBehaviour
    {
        public const float MinLaunchSpeed = 60f;
        public const float ParryDamageMultiplier = 2.5f;

        public static void Parry(ProjectileController projectile, GameObject parrier, Vector3 direction, float freezeDuration, bool enemyProjectile)
        {
            // Only the server changes the shot, and a shot that already carries this component is
            // skipped, so parrying it again does nothing.
            if (!NetworkServer.active || !projectile || projectile.GetComponent<V1ParriedProjectile>())
                return;
            // Enemy shots freeze their shooter for the beat.
            if (enemyProjectile)
                SkillStates.V1ParryFreezeState.Apply(projectile.owner ? projectile.owner.GetComponent<CharacterBody>() : null, freezeDuration);
            var team = projectile.GetComponent<TeamFilter>();
            // The old team is read before the team index is overwritten below, so its hurtboxes
            // can still be found and unignored.
            var originalTeam = team ? team.teamIndex : TeamIndex.None;
            var parryTeam = TeamComponent.GetObjectTeam(parrier);
            // Order matters here. The old owner's collision ignore is lifted before SetOwner;
            // after the owner changes, the ignore is set again for the parrier.
            projectile.IgnoreCollisionsWithOwner(false);
            SetTeamCollisions(projectile, originalTeam, false); // let the old team's hurtboxes be hit now
            projectile.SetOwner(parrier);
            if (team)
                team.teamIndex = parryTeam;
            projectile.IgnoreCollisionsWithOwner(true);
            SetTeamCollisions(projectile, parryTeam, true);  // and ignore the new owner's team
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                // Enemy shots get 2.5x damage and own shots get 2x. For example, 10 damage becomes
                // 25 or 20.
                damage.damage *= enemyProjectile ? ParryDamageMultiplier : BoostDamageMultiplier;
                damage.crit |= enemyProjectile; // parried enemy shots always crit
            }
            // Overlap attacks are refreshed after the damage change so they use the new values.
            // Those missing a controller or damage component are left alone.
            foreach (var overlap in projectile.GetComponents<ProjectileOverlapAttack>())
            {
                if (overlap.projectileController && overlap.projectileDamage)
                    overlap.UpdateAttackValues();
            }
            // The old target belonged to the other side, so drop it.
            var targetComponent = projectile.GetComponent<ProjectileTargetComponent>();
            if (targetComponent)
                targetComponent.target = null;
            // The component is added last, after owner, team and damage are final.
            projectile.gameObject.AddComponent<V1ParriedProjectile>().Begin(direction, freezeDuration);
        }

        // Toggles collisions between the projectile's colliders and every hurtbox of the given team.
        static void SetTeamCollisions(ProjectileController projectile, TeamIndex team, bool ignore)
        {
            if (team == TeamIndex.None || projectile.myColliders == null)
                return;
            foreach (var surface in HurtBox.readOnlyIgnoreFriendliesList)
            {
                if (!surface || !surface.collider || !surface.healthComponent || !surface.healthComponent.body)
                    continue;
                var surfaceTeam = surface.healthComponent.body.teamComponent;
                if (!surfaceTeam || surfaceTeam.teamIndex != team)
                    continue;
                foreach (var own in projectile.myColliders)
                {
                    if (own)
                        Physics.IgnoreCollision(surface.collider, own, ignore);
                }
            }
        }

        public const float BoostDamageMultiplier = 2f;
        Vector3 _launchDirection;
        float _launchSpeed;
        float _remaining;
        bool _usedGravity;
        Rigidbody _rigidbody;
        ProjectileSimple _simple;
        ProjectileSteerTowardTarget _steer;

        void Begin(Vector3 direction, float freezeDuration)
        {
            _rigidbody = GetComponent<Rigidbody>();
            _simple = GetComponent<ProjectileSimple>();
            _steer = GetComponent<ProjectileSteerTowardTarget>();
            // The launch speed comes from the faster of the rigidbody's speed and the desired
            // forward speed. For example, 40 gives 80 and 20 gives max(40, 60) = 60.
            var pre = _rigidbody ? _rigidbody.velocity.magnitude : 0f;
            if (_simple)
                pre = Mathf.Max(pre, _simple.desiredForwardSpeed);
            // Twice as fast as it came in, and never slower than MinLaunchSpeed.
            _launchSpeed = Mathf.Max(pre * 2f, MinLaunchSpeed);
            _launchDirection = direction.normalized;
            _remaining = freezeDuration;
            // These are turned off so nothing moves or steers the shot during the beat. Launch
            // turns the simple mover back on; steering stays off.
            if (_simple)
                _simple.enabled = false;
            if (_steer)
                _steer.enabled = false;
            if (_rigidbody)
            {
                _usedGravity = _rigidbody.useGravity;
                _rigidbody.useGravity = false;
                _rigidbody.velocity = Vector3.zero;
                _rigidbody.angularVelocity = Vector3.zero;
            }
            // A freeze of zero or less launches at once, because FixedUpdate would never count it
            // down.
            if (_remaining <= 0f)
                Launch();
        }

        void FixedUpdate()
        {
            // Hold the shot still for the beat, then launch it.
            if (_remaining <= 0f)
                return;
            // Velocity is zeroed every physics tick while the beat lasts, not just once.
            if (_rigidbody)
                _rigidbody.velocity = Vector3.zero;
            _remaining -= Time.fixedDeltaTime;
            if (_remaining <= 0f)
                Launch();
        }

        void Launch()
        {
            transform.rotation = Util.QuaternionSafeLookRotation(_launchDirection);
            if (_simple)
            {
                _simple.desiredForwardSpeed = _launchSpeed;
                _simple.enabled = true;
            }
            if (_rigidbody)
            {
                // Gravity is restored to its value from before the parry.
                _rigidbody.useGravity = _usedGravity;
                _rigidbody.velocity = _launchDirection * _launchSpeed;
            }
        }
    }
}
