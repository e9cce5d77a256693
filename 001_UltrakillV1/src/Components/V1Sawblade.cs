using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace UltrakillV1.Components
{
    // A fired sawblade: it flies straight for its lifetime, cutting enemies it touches and
    // bouncing off terrain. Hits and bounces draw from a hit budget, and the saw breaks
    // once that budget runs out. Magnets bend its flight and a punch redirects it. A
    // networked mirror follows its spawn, redirects and breaks.
    public class V1Sawblade : MonoBehaviour
    {
        public const float UkSpeed = 200f;
        public const float Lifetime = 15f;     // seconds
        /// <summary>
        /// The same enemy can be struck at most once per 0.15 s outside grinding.
        /// </summary>
        public const float SameEnemyCooldown = 0.15f; // seconds
        public const float MultiHitInterval = 0.15f;  // seconds
        public const float TouchRadius = 0.26f;
        public const float ExtraBounceDistance = 2.6f;
        public const float ProcCoefficient = 0.5f;
        public const float FodderMultiplier = 1.5f;
        public const float PunchRadius = 3.5f;

        /// <summary>
        /// Holds only enabled saws; OnEnable and OnDisable keep it current.
        /// </summary>
        public static readonly List<V1Sawblade> Active = new List<V1Sawblade>();

        public GameObject Owner;
        public Vector3 Velocity;
        public float HitAmount = 3.9f; // hit budget: -1 per enemy hit, -0.25 per bounce
                                       // (-0.1 inside a magnet field), -0.125 per
                                       // follow-up bounce
        public int MultiHitAmount = 1; // above 1 the saw stops on an enemy and grinds it
        public DamageSource Source = DamageSource.Primary;
        public bool BounceToSurfaceNormal; // bounces send the saw out along the surface
                                           // normal instead of reflecting it
        public bool FodderDamageBoost; // x1.5 on non-champion, human-sized targets
        public bool Punchable { get; private set; }

        private float _damageCoefficient;
        private bool _crit;
        private bool _punched;

        // Heated saws ignite what they hit. MirrorId ties this saw to its networked mirror.
        public bool Heated;
        public int MirrorId;
        private float _age;
        private Vector3 _position;
        private Vector3 _visualOffset; // muzzle - position at spawn; the drawn saw
                                       // eases from the muzzle onto its true position
        private TeamIndex _team;

        // The last enemy hit can't be hit again until the cooldown runs out.
        private RoR2.HealthComponent _currentEnemy;
        private float _sameEnemyCooldown;

        // Multi-hit grinding: stopped on one enemy, slicing it every MultiHitInterval.
        private bool _stopped;
        private int _multiHitsLeft;
        private float _multiHitCooldown;
        private HurtBox _stoppedOn;
        private Vector3 _velocityBeforeStop;

        // Spawns a saw from the template (or a bare object) and its networked mirror.
        public static V1Sawblade Spawn(
            GameObject owner,
            GameObject template,
            Vector3 position,
            Vector3 velocity,
            bool crit,
            float damageCoefficient)
        {
            var sawObject = template
                ? UnityEngine.Object.Instantiate(
                      template,
                      position,
                      Quaternion.LookRotation(velocity))
                : new GameObject(nameof(V1Sawblade));
            sawObject.transform.position = position;
            sawObject.SetActive(true); // templates park inactive
            var saw = sawObject.AddComponent<V1Sawblade>();
            saw.Owner = owner;
            saw.Velocity = velocity;
            saw._crit = crit;
            saw._damageCoefficient = damageCoefficient;
            saw._position = position;
            // Team comes from the owner; IsEnemy skips that team and the owner itself.
            saw._team = TeamComponent.GetObjectTeam(owner);

            // Random orbit direction around magnets.
            saw._magnetDirection = UnityEngine.Random.value < 0.5f ? -1 : 1;

            // The local player's saw starts drawn at the viewmodel muzzle.
            var muzzle = V1ViewmodelController.LocalMuzzle;
            if (muzzle && owner && owner.GetComponent<V1ViewmodelController>())
            {
                // Without a local viewmodel the offset stays zero and the saw is drawn at its true
                // position.
                saw._visualOffset = muzzle.position - position;
            }

            // Only the drawn transform moves; _position keeps the true flight position.
            sawObject.transform.position = position + saw._visualOffset;

            // Clear trails so the move to the drawn start position leaves no streak.
            foreach (var trail in sawObject.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.Clear();
            }

            // Mirror sync: spawn the networked copy of this saw.
            saw.MirrorId = V1Network.NextId();
            V1Network.MirrorKind mirror;
            // The mirror kind follows template identity; any other template, or none, mirrors as a
            // plain saw.
            if (template && template == ModAssets.UkSawHeatedTemplate)
            {
                mirror = V1Network.MirrorKind.SawHeated;
            }
            else if (template && template == ModAssets.UkSawOverheatTemplate)
            {
                mirror = V1Network.MirrorKind.SawOverheat;
            }
            else
            {
                mirror = V1Network.MirrorKind.Saw;
            }

            V1Network.SpawnMirror(owner, saw.MirrorId, mirror, position, velocity);
            return saw;
        }

        private void OnEnable()
        {
            Active.Add(this);
        }

        private void OnDisable()
        {
            Active.Remove(this);
        }

        private float Speed => 104f;

        // Per tick: age out, grind while stopped, follow magnets, hit enemies already
        // touching, then sweep the move for enemies and terrain.
        private void FixedUpdate()
        {
            var dt = Time.fixedDeltaTime;
            _age += dt;
            if (_age > Lifetime)
            {
                // Lifetime expiry removes the saw without the shatter sound or effect.
                Break(shatter: false);

                return;
            }

            if (_sameEnemyCooldown > 0f)
            {
                _sameEnemyCooldown -= dt;
                if (_sameEnemyCooldown <= 0f)
                {
                    // Once the cooldown runs out the last enemy can be hit again.
                    _currentEnemy = null;
                }
            }

            // Stopped on an enemy: grind it instead of moving.
            if (_stopped)
            {
                Grind(dt);
                UpdateVisual();

                return;
            }

            OrbitMagnets();

            // Enemies already touching the saw.
            foreach (var collider in Physics.OverlapSphere(
                         _position,
                         TouchRadius,
                         LayerIndex.entityPrecise.mask,
                         QueryTriggerInteraction.Collide))
            {
                var touched = collider.GetComponent<HurtBox>();
                if (IsEnemy(touched))
                {
                    TouchEnemy(touched, _position);
                }

                // A touch can stop the saw for grinding; the rest of the tick is skipped then.
                if (_stopped || !enabled)
                {
                    return;
                }
            }

            var displacement = Velocity * dt;
            var candidateDistance = displacement.magnitude;
            // A stopped or near-zero velocity skips the sweep, which would otherwise divide by
            // zero below.
            if (candidateDistance < 0.0001f)
            {
                return;
            }

            var moveDirection = displacement / candidateDistance;

            // Sweep the move, nearest contacts first.
            var hits = Physics.SphereCastAll(
                _position,
                0.13f,
                moveDirection,
                candidateDistance,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask,
                QueryTriggerInteraction.Collide);
            // Sweep results come unordered. Sorted, a wall in front of an enemy bounces the saw
            // before the enemy is reached.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (var hit in hits)
            {
                var hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox)
                {
                    if (IsEnemy(hurtBox))
                    {
                        // Contacts already overlapping at the start of the sweep report distance 0
                        // and no usable point, so the saw's own position is used.
                        TouchEnemy(hurtBox, hit.distance > 0f ? hit.point : _position);
                        if (_stopped || !enabled)
                        {
                            return;
                        }
                    }
                }
                else if ((LayerIndex.world.mask & (1 << hit.collider.gameObject.layer)) != 0
                         && !hit.collider.isTrigger
                         && hit.distance > 0f)
                {
                    // A bounce replaces this tick's move; Bounce sets the new position and the
                    // rest of the distance isn't flown.
                    Bounce(hit.point, hit.normal, costHit: true);
                    if (!enabled)
                    {
                        return;
                    }

                    // Up to three follow-up bounces along the new direction, at the
                    // lower cost, stopping at the first free ray.
                    for (var bounce = 0; bounce < 3; bounce++)
                    {
                        // Each follow-up looks 2.6 units ahead along the new heading.
                        if (!Physics.Raycast(
                                _position,
                                Velocity.normalized,
                                out var followUpHit,
                                ExtraBounceDistance,
                                LayerIndex.world.mask,
                                QueryTriggerInteraction.Ignore))
                        {
                            break;
                        }

                        Bounce(followUpHit.point, followUpHit.normal, costHit: false);
                        if (!enabled)
                        {
                            return;
                        }
                    }

                    UpdateVisual();

                    return;
                }
            }

            _position += displacement;

            UpdateVisual();
        }

        // The drawn position eases from the muzzle offset onto the true position over the
        // first 0.12 s.
        private void UpdateVisual()
        {
            // At age 0.06 half the muzzle offset remains; from 0.12 s on it is gone.
            var t = 1f - Mathf.Clamp01(_age / 0.12f);
            transform.position = _position + _visualOffset * t;

            // Zero velocity, while grinding, keeps the last facing instead of calling LookRotation
            // on a zero vector.
            if (Velocity.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(Velocity);
            }
        }

        private bool IsEnemy(HurtBox Box)
        {
            return Box
                && Box.healthComponent
                && Box.healthComponent.alive
                && Box.healthComponent.gameObject != Owner
                && Box.teamIndex != _team;
        }

        // Inside a magnet's field the saw turns toward the nearest magnet, offset 85 degrees
        // to its orbit side, keeping its speed; it becomes punchable there.
        int _magnetDirection = 1;
        private void OrbitMagnets()
        {
            V1Magnet orbiting = null;
            var nearest = float.MaxValue;
            foreach (var magnet in V1Magnet.Active)
            {
                // Of the fields that contain the saw, the nearest magnet wins.
                if (magnet && magnet.Contains(_position)
                    && (_position - magnet.Center).sqrMagnitude < nearest)
                {
                    nearest = (_position - magnet.Center).sqrMagnitude;
                    orbiting = magnet;
                }
            }

            if (orbiting == null)
            {
                return;
            }

            // Nothing here resets Punchable, so once in a field or after a bounce the saw stays
            // punchable.
            Punchable = true;

            var speed = Velocity.magnitude;
            var toMagnet = (orbiting.transform.position - _position).normalized;
            // The heading toward the magnet is turned 85 degrees about world up to the orbit side.
            // The saw thus runs nearly tangent and circles.
            var target = Quaternion.Euler(0f, 85f * _magnetDirection, 0f) * (toMagnet * speed);
            // An unlimited angle snaps straight to the target heading. The target has the same
            // length, so speed is kept.
            Velocity = Vector3.RotateTowards(Velocity, target, float.PositiveInfinity, speed);
        }

        private bool InMagnetField()
        {
            foreach (var magnet in V1Magnet.Active)
            {
                if (magnet && magnet.Contains(_position))
                {
                    return true;
                }
            }

            return false;
        }

        private void Bounce(Vector3 Point, Vector3 Normal, bool costHit)
        {
            // The budget is checked before paying, so a costed bounce breaks only once the budget
            // is already at or below zero. Follow-up bounces never break the saw but can push the
            // budget below zero.
            if (costHit && HitAmount <= 0f)
            {
                Break(shatter: true);

                return;
            }

            var speed = Velocity.magnitude;
            // Both branches keep the current speed.
            Velocity = BounceToSurfaceNormal
                ? Normal * speed
                : Vector3.Reflect(Velocity.normalized, Normal) * speed;
            _position = Point + Normal * 0.05f; // escape the surface before flying on
            Punchable = true;

            _currentEnemy = null; // every bounce lets it strike the same enemy again
            _sameEnemyCooldown = 0f;

            // Inside a magnet field a wall bounce reverses the orbit and costs less.
            if (costHit)
            {
                var inField = InMagnetField();
                if (inField)
                {
                    _magnetDirection = -_magnetDirection;
                }

                HitAmount -= inField ? 0.10f : 0.25f;
            }
            else
            {
                // Follow-up bounce.
                HitAmount -= 0.125f;
            }

            ModSounds.Play(
                ModSounds.SawBounce,
                gameObject,
                UnityEngine.Random.Range(0.9f, 1.1f));
            if (ModAssets.UkSawBounceEffect)
            {
                EffectManager.SpawnEffect(
                    ModAssets.UkSawBounceEffect,
                    new EffectData { origin = Point, rotation = Quaternion.LookRotation(Normal) },
                    transmit: true);
            }
        }

        private void TouchEnemy(HurtBox Box, Vector3 Point)
        {
            var enemy = Box.healthComponent;

            // One hit per enemy until the same-enemy cooldown runs out.
            if (_sameEnemyCooldown > 0f && _currentEnemy == enemy)
            {
                return;
            }

            // A multi-hit saw stops on the enemy and grinds it.
            if (MultiHitAmount > 1)
            {
                // Stopping costs nothing; each grind slice pays one from the budget.
                _stopped = true;
                _stoppedOn = Box;
                _multiHitsLeft = MultiHitAmount;
                _multiHitCooldown = 0f;          // first grind tick damages at once
                _velocityBeforeStop = Velocity;
                _currentEnemy = enemy;
                _sameEnemyCooldown = SameEnemyCooldown;
                return;
            }

            // Otherwise hit once, costing one from the hit budget.
            _currentEnemy = enemy;
            _sameEnemyCooldown = SameEnemyCooldown;
            // From 3.9 with no bounces: 2.9, 1.9, 0.9, so the third hit breaks the saw.
            HitAmount--;
            Damage(Box, Point);

            // This breaks below a full hit, while bounces alone can leave 0 to 1 without breaking.
            if (HitAmount < 1f)
            {
                Break(shatter: true);
            }
        }

        // While stopped: a slice every MultiHitInterval while the enemy lives and slices
        // remain; then the saw flies on, or shatters if its hit budget is spent.
        private void Grind(float DeltaTime)
        {
            // With zero velocity, Damage starts its bullet at the saw's own position or the
            // fallback below the enemy.
            Velocity = Vector3.zero;
            _multiHitCooldown -= DeltaTime;

            if (_multiHitCooldown > 0f)
            {
                return;
            }

            // Slicing ends when the enemy dies or the slices run out. The budget may go negative
            // mid-grind and is only checked on release. For example, 3 slices from 1.9 leave -1.1,
            // which shatters.
            if (_stoppedOn && _stoppedOn.healthComponent && _stoppedOn.healthComponent.alive && _multiHitsLeft > 0)
            {
                _multiHitsLeft--;
                HitAmount--;

                Damage(_stoppedOn, _position);

                _multiHitCooldown = MultiHitInterval;

                return;
            }

            _stopped = false;
            // The refreshed cooldown keeps the saw from stopping on the same enemy again at once.
            Velocity = _velocityBeforeStop;
            _sameEnemyCooldown = SameEnemyCooldown;
            if (HitAmount <= 0f)
            {
                Break(shatter: true);
            }
        }

        // One bullet from just behind the contact point toward the hit enemy, filtered to
        // that enemy only.
        private void Damage(HurtBox Box, Vector3 Point)
        {
            RoR2.CharacterBody body = Owner ? Owner.GetComponent<RoR2.CharacterBody>() : null;
            RoR2.CharacterBody target = Box.healthComponent ? Box.healthComponent.body : null;
            var victim = Box.healthComponent;
            // Punch and fodder boost stack: 2 × 1.5 = 3 times damage.
            float multiplier = _punched
                ? 2f // punched saws deal double damage
                : 1f;

            // Fodder boost: non-champion, human-sized targets take extra damage.
            if (FodderDamageBoost && target && !target.isChampion
                && target.hullClassification == HullClassification.Human)
            {
                multiplier *= FodderMultiplier;
            }

            var enemyCenter = Box.transform.position;

            // Start half a unit behind the contact point; fall back below the enemy center
            // when the two coincide.
            var sparkOrigin = Point - Velocity.normalized * 0.5f;
            // Closer than 0.1 units, the direction to the center would be unreliable.
            if ((enemyCenter - sparkOrigin).sqrMagnitude < 0.01f)
            {
                sparkOrigin = enemyCenter - Vector3.up * 0.5f;
            }

            var damageType = Heated
                ? DamageType.IgniteOnHit
                : DamageType.Generic;

            new BulletAttack
            {
                // The bullet reaches one unit past the enemy center and is filtered to that enemy
                // alone. An owner without a body falls back to 12 base damage.
                owner = Owner, weapon = Owner, origin = sparkOrigin, aimVector = (enemyCenter - sparkOrigin).normalized, minSpread = 0f, maxSpread = 0f, bulletCount = 1, damage = (body ? body.damage : 12f) * _damageCoefficient * multiplier, damageType = new DamageTypeCombo(damageType, DamageTypeExtended.Generic, Source), isCrit = _crit, force = 300f,
                procCoefficient = ProcCoefficient, radius = 0.30f, maxDistance = Vector3.Distance(sparkOrigin, enemyCenter) + 1f, smartCollision = false, stopperMask = 0, filterCallback = (BulletAttack bullet, ref BulletAttack.BulletHit info) => info.hitHurtBox && info.hitHurtBox.healthComponent == victim,
                hitEffectPrefab = ModAssets.UkBulletSparkEffect,
            }.Fire();

            ModSounds.Play(
                ModSounds.SawHit,
                gameObject,
                UnityEngine.Random.Range(0.9f, 1.1f));
        }

        // A punch sends a punchable saw along the given direction at no less than base
        // speed, doubles its damage and gives it at least five more seconds of flight.
        public void Punch(Vector3 direction)
        {
            if (!Punchable)
            {
                return;
            }

            _punched = true;
            _stopped = false;
            _currentEnemy = null; // the punch frees it from whatever it hit
            _sameEnemyCooldown = 0f;
            // A punch never slows the saw below 104.
            Velocity = direction.normalized * Mathf.Max(Speed, Velocity.magnitude);
            // A saw aged 12 s drops back to 10, leaving five seconds. A younger saw keeps its age.
            _age = Mathf.Min(_age, Lifetime - 5f);

            // Mirror sync: the networked copy takes the same heading.
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Redirect, _position, Velocity);
        }

        // shatter: break sound and effect; otherwise (lifetime expiry) the saw is removed quietly.
        private void Break(bool shatter)
        {
            // Mirror sync: the networked copy breaks or is removed the same way.
            V1Network.MirrorEventFor(
                Owner,
                MirrorId,
                shatter ? V1Network.MirrorEventType.Break : V1Network.MirrorEventType.Remove,
                _position,
                default
            );
            if (shatter)
            {
                ModSounds.Play(
                    ModSounds.SawBreak,
                    gameObject,
                    UnityEngine.Random.Range(0.9f, 1.1f));
                if (ModAssets.UkSawBreakEffect)
                {
                    EffectManager.SpawnEffect(
                        ModAssets.UkSawBreakEffect,
                        new EffectData { origin = _position },
                        transmit: true);
                }
            }

            // Destroy waits for the end of the frame; disabled now, the broken saw takes no
            // further tick, touch or punch before that.
            enabled = false;
            Destroy(gameObject);
        }
    }
}
