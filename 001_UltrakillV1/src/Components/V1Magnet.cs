using System;
using System.Collections.Generic;
using System.Linq;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    /// <summary>
    /// A thrown magnet that sticks wherever it lands and holds a sphere that pulls in loose
    /// nails and light enemies. A blinking light shows how close it is to breaking; when its
    /// time runs out or it carries too much weight, it breaks and launches its caught nails outward.
    /// </summary>
    public class V1Magnet : MonoBehaviour
    {
        // ---- Tuning ----
        // ULTRAKILL measurements, scaled by 0.52 to this game's units; the magnet holds for 12 seconds.
        public const float UkRadius = 25f;
        /// <summary>
        /// UkRadius times 0.52 is exactly 13.
        /// </summary>
        public const float Radius = 13f;                   // 13 m sphere
        public const float UkThrowSpeed = 100f;
        public const float Lifetime = 12f;
        public const float SpringStrength = 600f;
        /// <summary>
        /// A nail whose velocity dotted with the vector to the center reaches this size, in either
        /// direction, gets no pull and is not counted toward the load.
        /// </summary>
        public const float MaxDotForPull = 270.4f;

        // ---- Weight ----
        // A magnet alone can hold MaxWeight, and each other magnet within its sphere adds as much again.
        public const float MaxWeight = 10f;
        public const float NailWeight = 0.2f;              // a loose nail
        public const float EnemyWeight = 1f;
        public const float UkLaunchSpeed = 120f;
        public const float UkLaunchAimRadius = 5f;
        // Enemies with nails in them are drawn in: each nail adds EnemyPullPerNail to the pull,
        // up to MaxEnemyPull, and an enemy resting on the ground is lifted as well.
        public const float EnemyPullPerNail = 8f;
        public const float MaxEnemyPull = 80f;
        public const float EnemyPullEdgeStrength = 0.5f;   // strength at the rim, 1 at the center
        public const float EnemyLift = 4f;
        public const float EnemyPullInterval = 0.1f;       // force is sent 10 times a second

        public GameObject Owner;

        /// <summary>Counts the owner's magnets that are not broken.</summary>
        public static int CountOwnedBy(GameObject owner)
        {
            int count = 0;
            foreach (V1Magnet magnet in Active)
                if (magnet && magnet.Owner == owner && !magnet._broken) count++;
            return count;
        }

        // ---- Throwing ----

        /// <summary>
        /// Spawns a magnet at a point in space, flying in the given direction.
        /// </summary>
        public static V1Magnet Throw(GameObject owner, Vector3 position, Vector3 direction)
        {
            // Without the template asset a bare object is made, so the magnet still works but has
            // no model.
            GameObject go = ModAssets.UkMagnetTemplate ? UnityEngine.Object.Instantiate(ModAssets.UkMagnetTemplate, position, Quaternion.LookRotation(direction))
                : new GameObject("V1Magnet");
            go.transform.position = position;
            go.SetActive(true);
            V1Magnet magnet = go.AddComponent<V1Magnet>();
            magnet.Owner = owner;
            magnet._team = TeamComponent.GetObjectTeam(owner);
            // 100 * 0.52 gives a throw speed of 52 m/s.
            magnet._velocity = direction.normalized * (UkThrowSpeed * 0.52f);
            // The id is taken before the mirror spawns so that later Stick and Break events refer
            // to the same mirror.
            magnet.MirrorId = V1Network.NextId();
            V1Network.SpawnMirror(owner, magnet.MirrorId, V1Network.MirrorKind.Magnet, position, magnet._velocity);
            return magnet;
        }

        private readonly HashSet<V1Nail> _caught = new HashSet<V1Nail>();
        private Vector3 _velocity;
        private float _age;
        private HealthComponent _onEnemy;           // the enemy it is resting on
        private int _heldNails;                      // nails in the sphere still reaching its center
        private readonly HashSet<HealthComponent> _pulled = new HashSet<HealthComponent>();
        private float _nextPull;
        private float _nextBeep;
        private bool _broken;
        private TeamIndex _team;
        // Identifies this magnet's mirror on the other players' side.
        public int MirrorId;

        public static readonly List<V1Magnet> Active = new List<V1Magnet>();

        /// <summary>Has it stuck to a surface or an enemy?</summary>
        public bool Attached { get; private set; }
        // ---- Shooting ----

        // A shot passing this close to the center hits the magnet.
        public const float HitRadius = 0.6f;

        // How much damage the magnet takes before it breaks.
        public float Health = 3f;
        /// <summary>
        /// Stays set for 1.25 seconds after a zap, so a chain of zaps passing back through this
        /// magnet stops here instead of looping.
        /// </summary>
        private bool _beenZapped;

        /// <summary>
        /// This is 1.35 * 0.52, so the sphere's center sits just ahead of the magnet's pivot.
        /// </summary>
        public const float FieldOffset = 0.70199996f;
        public const float NoseReach = 0.52f * 4f;   // distance from center to nose

        /// <summary>The center of the attraction sphere, just ahead of the magnet.</summary>
        public Vector3 Center => transform.position + transform.forward * FieldOffset;

        public HealthComponent OnEnemy => _onEnemy;

        /// <summary>
        /// Deals damage to the magnet; it breaks once its health is gone.
        /// </summary>
        public void DamageMagnet(float damage)
        {
            if (_broken) return;
            Health -= damage;
            if (Health <= 0f) Break();
        }

        public void Zap(GameObject attacker, HashSet<UnityEngine.Object> alreadyHit, float damage)
        {
            if (_beenZapped || _broken) return;
            _beenZapped = true;
            V1Vfx.SpawnFlash(transform.position, V1Electricity.ElectricColor, HitRadius, 0.25f, transform);

            StartCoroutine(V1Electricity.MagnetZap(this, attacker, alreadyHit, damage));
            Invoke(nameof(ResetZap), 1.25f);
        }

        private void ResetZap(){ _beenZapped = false; }

        /// <summary>
        /// The comparison uses squared distances, so no square root is needed; a broken magnet
        /// contains nothing.
        /// </summary>
        public bool Contains(Vector3 position) => !_broken && (position - Center).sqrMagnitude < Radius * Radius;
        /// <summary>
        /// Nails caught after the break never join the set that Break launches.
        /// </summary>
        public void Catch(V1Nail nail) { if (!_broken) _caught.Add(nail); }
        public void Release(V1Nail nail) => _caught.Remove(nail);

        /// <returns>the magnets the ray hits in clear sight, with their distance along the ray, nearest first</returns>
        public static List<(V1Magnet, float)> FindOnRay(Ray ray, float maxDistance)
        {
            List<(V1Magnet, float)> hits = new List<(V1Magnet, float)>();
            Vector3 dir = ray.direction.normalized;
            foreach (V1Magnet magnet in Active)
            {
                if (!magnet || magnet._broken) continue;
                Vector3 toCenter = magnet.Center - ray.origin;
                // This is the distance along the ray to the point nearest the center, so magnets
                // behind the origin come out negative and are skipped.
                float dist = Vector3.Dot(toCenter, dir);
                if (dist < 0f || dist > maxDistance) continue;
                // The perpendicular distance from the center to the ray must be within HitRadius.
                if ((toCenter - dir * dist).sqrMagnitude > V1Magnet.HitRadius * V1Magnet.HitRadius)
                {
                    continue;
                }

                // Any world geometry between the origin and the center hides the magnet, even if
                // the ray itself passes close to it.
                if(Physics.Linecast(ray.origin, magnet.Center, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }

                hits.Add((magnet, dist));
            }
            hits.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            return hits;
        }

        public void Shoot()
        {
            if(_broken) return;
            ModSounds.Play(ModSounds.PunchHit, gameObject, 0.8f);
            V1Vfx.SpawnFlash(transform.position, Color.white, 0.8f, 0.12f);
            Break();
        }

        /// <summary>
        /// The static Active list holds only enabled magnets, and every static lookup here walks
        /// that list.
        /// </summary>
        private void OnEnable() => Active.Add(this);
        private void OnDisable() => Active.Remove(this);

        private void OnDestroy()
        {
            // The Break event goes out whenever the object is destroyed, whether by Break or any
            // other way.
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Break, transform.position, Vector3.zero);
        }

        public class MagnetPull : INetMessage
        {
            public NetworkInstanceId Target;
            public Vector3 VelocityChange;
            // The largest change PullEnemies sends in one interval: the full pull plus the lift.
            private static readonly float MaxVelocityChange =
                Mathf.Sqrt(MaxEnemyPull * EnemyPullInterval * MaxEnemyPull * EnemyPullInterval + EnemyLift * EnemyLift);
            public static void Request(CharacterBody body, Vector3 velocityChange)
            {
                // On the host the pull is applied directly; a client sends the request to the
                // server, and a body without a NetworkIdentity is not pulled.
                if (NetworkServer.active) { Apply(body, velocityChange); return; }
                NetworkIdentity identity = body.GetComponent<NetworkIdentity>();
                if (identity) new MagnetPull { Target = identity.netId, VelocityChange = velocityChange }.Send(NetworkDestination.Server);
            }
            private static void Apply(CharacterBody body, Vector3 velocityChange)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) return;
                // HealthComponent.TakeDamageForce multiplies its argument by the body's mass
                // before CharacterMotor.ApplyForce consumes it as velocity, matching vanilla
                // force-carrying code, so dividing keeps the pull in meters per second.
                float mass = body.characterMotor ? body.characterMotor.mass
                    : (body.rigidbody ? body.rigidbody.mass : 100f);
                body.healthComponent.TakeDamageForce(velocityChange * mass, alwaysApply: true, disableAirControlUntilCollision: true);
            }
            public void Serialize(NetworkWriter writer) { writer.Write(Target); writer.Write(VelocityChange); }
            public void Deserialize(NetworkReader reader) { Target = reader.ReadNetworkId(); VelocityChange = reader.ReadVector3(); }
            public void OnReceived()
            {
                // The server checks the target again, because a client request may name any body
                // and any force.
                if (!NetworkServer.active) return;
                GameObject target = NetworkServer.FindLocalObject(Target);
                CharacterBody body = target ? target.GetComponent<CharacterBody>() : null;
                // Only bodies a magnet can draw in are pulled, and never harder than one pull step.
                if (!body || body.isChampion || body.hullClassification != HullClassification.Human) return;
                float sqr = VelocityChange.sqrMagnitude;
                // NaN or infinite input is dropped, since ClampMagnitude would not make it safe to
                // use.
                if (float.IsNaN(sqr) || float.IsInfinity(sqr)) return;
                Apply(body, Vector3.ClampMagnitude(VelocityChange, MaxVelocityChange));
            }
        }

        /// <summary>
        /// Spring pull toward the center for a loose nail. A nail moving too fast along the pull
        /// line is let by and not counted as held.
        /// </summary>
        public Vector3 PullOn(Vector3 position, Vector3 velocity)
        {
            Vector3 toward = Center - position;
            if (Mathf.Abs(Vector3.Dot(velocity, toward)) >= MaxDotForPull) return Vector3.zero;
            // The count builds up across the pulls of one physics step, and FixedUpdate resets it
            // to zero after reading the load.
            _heldNails++;
            // The pull fades linearly from full strength at the center to zero at the rim, so a
            // nail 6.5 m out gets half the spring force.
            float strength = Mathf.Clamp01((Radius - toward.magnitude) / Radius);
            return toward * (SpringStrength * strength);
        }

        // ---- Flight and landing ----

        private void FixedUpdate()
        {
            if (_broken) return;
            float dt = Time.fixedDeltaTime;
            _age += dt;

            if (!Attached) Fly(dt);
            else if (_onEnemy && !_onEnemy.alive) { _onEnemy = null; transform.SetParent(null, true); }

            PullEnemies();

            // The limit grows with nearby magnets: with two others in range it is 10 * 3 = 30.
            float limit = MaxWeight * (ConnectedCount() + 1);
            // For example, 50 held nails and one pulled enemy make 50 * 0.2 + 1 = 11, which breaks
            // a lone magnet.
            float load = _heldNails * NailWeight + _pulled.Count * EnemyWeight;
            _heldNails = 0;

            Beep(load / limit);
            // Running out of time and going over the limit break the magnet in the same way.
            if (_age >= Lifetime || load > limit) Break();
        }

        private void Fly(float dt)
        {
            // Gravity here is 20.8 m/s², which is 40 * 0.52.
            _velocity += Vector3.down * 20.8f * dt;
            Vector3 origin = transform.position;
            Vector3 step = _velocity * dt;
            float length = step.magnitude;
            if (length < 0.0001f) return;

            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            // The ray is cast a further NoseReach ahead so the nose touches a surface before the
            // pivot gets there. Triggers are included so that hurtboxes register.
            RaycastHit[] hits = Physics.RaycastAll(origin, step / length, length + NoseReach, mask, QueryTriggerInteraction.Collide);
            // RaycastAll returns hits in no set order, so they are sorted to make the nearest
            // valid surface win.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox)
                {
                    if (hurtBox.healthComponent && hurtBox.healthComponent.alive
                        && hurtBox.healthComponent.gameObject != Owner
                        && hurtBox.teamIndex != _team)
                    {
                        _onEnemy = hurtBox.healthComponent;
                        Stick(hit.point, hurtBox.transform);
                        return;
                    }
                    continue;   // an ally or the dead: keep looking
                }

                // Only solid world geometry holds the magnet.
                if ((LayerIndex.world.mask & (1 << hit.collider.gameObject.layer)) == 0) continue;
                if (hit.collider.isTrigger) continue;
                Stick(hit.point, hit.collider.transform);
                return;
            }
            transform.position = origin + step;
            transform.rotation = Quaternion.LookRotation(_velocity);
        }

        private void Stick(Vector3 point, Transform surface)
        {
            Attached = true;
            // Moving back by NoseReach along the flight direction leaves the nose at the point of
            // impact.
            transform.position = point - _velocity.normalized * NoseReach;
            // The Stick event is sent before parenting, so the mirror receives the world
            // position.
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Stick, transform.position, Vector3.zero);
            // Parenting to the struck transform makes the magnet follow a moving enemy or
            // platform.
            transform.SetParent(surface, true);
            _velocity = Vector3.zero;
            ModSounds.Play(ModSounds.PunchHit, gameObject, 1.5f);
            V1Vfx.SpawnFlash(transform.position, ModAssets.NailColor, 0.5f, 0.15f);
        }

        private int ConnectedCount()
        {
            int count = 0;
            foreach (V1Magnet magnet in Active)
                if (magnet && magnet != this && !magnet._broken
                    && (magnet.Center - Center).sqrMagnitude < Radius * Radius)
                    count++;
            return count;
        }

        /// <summary>
        /// An enemy with nails in it is drawn in: each nail adds <see cref="EnemyPullPerNail"/>
        /// to the pull (weaker toward the rim), and an enemy resting on the floor is lifted too.
        /// </summary>
        private void PullEnemies()
        {
            if (Time.time < _nextPull) return;
            _nextPull = Time.time + EnemyPullInterval;
            _pulled.Clear();
            Vector3 center = Center;
            // The nail table is copied first, because pulling can change it while the loop is
            // running.
            foreach (KeyValuePair<HealthComponent, int> pair in V1Nail.NailsIn.ToList())
            {
                HealthComponent health = pair.Key;
                if (!health || !health.alive || health == _onEnemy || pair.Value <= 0) continue;
                CharacterBody body = health.body;
                if (!body || body.isChampion || body.hullClassification != HullClassification.Human) continue;

                Vector3 toward = center - body.corePosition;
                float distance = toward.magnitude;
                // Bodies closer than 0.5 m are skipped, which avoids dividing by a near-zero
                // distance and jittering around the center.
                if (distance > Radius || distance < 0.5f) continue;

                _pulled.Add(health);

                // The falloff runs from 0.5 at the rim to 1 at the center. For example, 5 nails at
                // 6.5 m give 8 * 5 * 0.75 = 30, then 3 m/s per interval.
                float falloff = Mathf.Lerp(EnemyPullEdgeStrength, 1f, (Radius - distance) / Radius);
                float amount = Mathf.Min(MaxEnemyPull, EnemyPullPerNail * pair.Value * falloff);
                Vector3 velocityChange = toward / distance * (amount * EnemyPullInterval);
                if (body.characterMotor && body.characterMotor.isGrounded)
                    velocityChange.y = Mathf.Max(velocityChange.y, EnemyLift);
                MagnetPull.Request(body, velocityChange);
            }
        }

        private void Beep(float load)
        {
            if (Time.time < _nextBeep) return;
            load = Mathf.Clamp01(load);
            float left = Mathf.Clamp01(1f - _age / Lifetime);
            // The blink interval shrinks from 1 s down to 0.12 s as either time or capacity runs
            // out, and the color goes from green to red.
            _nextBeep = Time.time + Mathf.Lerp(0.12f, 1f, Mathf.Min(left, 1f - load));
            V1Vfx.SpawnFlash(transform.position, Color.Lerp(Color.green, Color.red, Mathf.Max(load, 1f - left)),
                             0.35f, 0.08f, transform);
        }

        // ---- Breaking ----

        /// <summary>
        /// Launches every loose caught nail outward from the center, turning it toward an enemy
        /// in its path, and destroys the magnet.
        /// </summary>
        public void Break()
        {
            if (_broken) return;
            _broken = true;
            Vector3 origin = Center;

            // Nails stuck in something, and nails that another magnet also holds, stay where they
            // are.
            List<V1Nail> released = _caught.Where(n => n && !n.Stuck && !(n.Magnets.Count > 1)).ToList();
            V1NailBurst burst = new V1NailBurst(released.Count);

            int nailsMask = LayerIndex.entityPrecise.mask;
            float nailSpeed = UkLaunchSpeed * 0.52f;           // 62.4 m/s
            float nailRadius = 2.6f;
            foreach (V1Nail nail in released)
            {
                Vector3 direction = nail.transform.position - origin;
                // A nail sitting at the center has no outward direction, so it is given a random
                // one.
                if (direction.sqrMagnitude < .0001f) direction = UnityEngine.Random.onUnitSphere;
                direction = direction.normalized;

                // A 2.6 m sphere cast up to 52 m bends the nail toward the first enemy hurtbox in
                // roughly that direction.
                if (Physics.SphereCast(nail.transform.position, nailRadius, direction,
                    out RaycastHit hit, 52f, nailsMask, QueryTriggerInteraction.Collide))
                {
                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    if (hurtBox && hurtBox.teamIndex != _team)
                        direction = (hit.point - nail.transform.position).normalized;
                }

                nail.Magnets.Remove(this);
                nail.Launch(direction * nailSpeed, burst);
            }
            _caught.Clear();

            if (released.Count > 0)
                ModSounds.Play(ModSounds.Explosion, gameObject, 1.4f, 0.4f);
            V1Vfx.SpawnFlash(origin, Color.red, 1f, 0.2f);
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
