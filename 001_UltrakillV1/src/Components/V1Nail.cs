using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>Virtual bullet: simulated by us, hitscans each FixedUpdate step for collisions.</summary>
    public class V1Nail : MonoBehaviour
    {
        public static readonly List<V1Nail> Active = new List<V1Nail>();

        /// <summary>Enemy bodies (HealthComponent) that currently have nails inside them,
        /// with the stuck-nail count per body. Feeds the Piercer zap.</summary>
        public static readonly Dictionary<HealthComponent, int> NailsIn = new Dictionary<HealthComponent, int>();

        public const float UkSpeed = 200f; // Ultrakill nail speed, units per second
        public const float DamageCoefficient = 0.2625f;
        public const float ProcCoefficient = 0.2f;
        private float _damageCoefficient = DamageCoefficient;
        public const float FreeLifetime = 5f;  // free nails live this long unless a magnet holds them
        public const float StuckLifetime = 5f;
        public const float MaxBounces = 30f;
        public const float BounceDamping = 0.75f;
        public const int MaxNails = 400; // oldest nail is freed beyond this

        public GameObject Owner;
        public Vector3 Velocity;
        public V1NailBurst Burst;
        public readonly List<V1Magnet> Magnets = new List<V1Magnet>();

        public int MirrorId;
        public bool Stuck { get; private set; }

        public const float VisualBlendTime = 0.12f; // the visual offset from the gun tip blends away over this

        private Vector3 _position;
        private Vector3 _visualOffset;
        private bool _crit, _heated;
        private float _age;
        private int _bounces;

        private HealthComponent _stuckIn; // enemy this nail is embedded in, tracked for zaps
        private TeamIndex _team;

        public static V1Nail Spawn(GameObject owner, Vector3 position, Vector3 velocity, bool crit, float damageCoefficient = DamageCoefficient, bool heated = false)
        {
            // Active is in spawn order, so Active[0] is the oldest live nail; a null entry at the
            // front is skipped and no nail is freed that call. It is destroyed at once, so it
            // leaves Active before the next nail of a burst checks the cap.
            if (Active.Count >= MaxNails && Active[0])
                GameObject.DestroyImmediate(Active[0].gameObject);

            // Falls back to the plain template when the heated one isn't loaded; with no template
            // at all the nail is a bare GameObject with no visuals.
            GameObject template = heated && ModAssets.UkNailHeatedTemplate ? ModAssets.UkNailHeatedTemplate : ModAssets.UkNailTemplate;
            GameObject go = template
                ? UnityEngine.Object.Instantiate(template, position, Quaternion.LookRotation(-velocity))
                : new GameObject("V1Nail");

            // Instantiate already placed the template here, but the bare-GameObject branch starts
            // at the origin, so the position is set for both.
            go.transform.position = position;
            go.SetActive(true);
            V1Nail nail = go.AddComponent<V1Nail>();
            nail.Owner = owner;
            nail.Velocity = velocity;
            nail._crit = crit;
            nail._position = position;

            // Only a body with a viewmodel controller gets the gun-tip offset; the simulated
            // _position stays on the aim line either way.
            var muzzle = V1ViewmodelController.LocalMuzzle;
            if (muzzle && owner && owner.GetComponent<V1ViewmodelController>())
                nail._visualOffset = muzzle.position - position;
            go.transform.position = position + nail._visualOffset; // visual-facing nails appear at the gun tip
            nail._damageCoefficient = damageCoefficient;
            nail._heated = heated;
            nail._team = TeamComponent.GetObjectTeam(owner);

            foreach (var trail in go.GetComponentsInChildren<TrailRenderer>(true))
                trail.Clear();

            // The mirror id is what later Stick and Redirect events refer to, so it must be
            // assigned before any event can fire.
            nail.MirrorId = V1Network.NextId();
            V1Network.SpawnMirror(owner, nail.MirrorId,
                heated ? V1Network.MirrorKind.NailHeated : V1Network.MirrorKind.Nail, position, velocity);
            return nail;
        }

        private void OnEnable() => Active.Add(this);

        /// <summary>
        /// Removal, magnet release and unsticking all run here, so destroying or disabling a nail
        /// from anywhere keeps Active, the magnets and NailsIn consistent.
        /// </summary>
        private void OnDisable()
        {
            Active.Remove(this);
            foreach (var mag in Magnets)
                if (mag) mag.Release(this);
            Magnets.Clear();
            Unstick();
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            _age += dt;

            if (Stuck)
            {
                // Destroyed when the body dies or the surface it sticks to is gone; nails in
                // walls expire after StuckLifetime.
                bool tethered = _stuckIn;
                // A nail in a live enemy never times out; it stays until the body dies, the nail
                // is freed by MaxNails, or its parent is gone.
                bool bodyDead = tethered && !_stuckIn.alive;
                // A destroyed parent also destroys this child, so the !transform.parent check
                // mainly catches a surface that was unparented or never assigned.
                if ((!tethered && _age > StuckLifetime) || bodyDead || !transform.parent)
                    GameObject.Destroy(gameObject);
                return;
            }

            // Any magnet holding the nail keeps it alive past FreeLifetime indefinitely.
            if (_age > FreeLifetime && Magnets.Count == 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }

            // Magnet membership is refreshed before the pull is summed, so a magnet the nail has
            // left no longer pulls this step.
            UpdateMagnets();

            // Nails drop under a constant downward acceleration.
            Vector3 acceleration = Vector3.down * 20.8f;
            Vector3 origin = _position;

            // The nail is pulled toward every magnet holding it.
            foreach (var mag in Magnets)
                if (mag) acceleration += mag.PullOn(origin, Velocity);

            Velocity += acceleration * dt;

            Vector3 step = Velocity * dt;
            float stepDist = step.magnitude;

            // Steps shorter than 1e-4 skip the sweep, which also avoids dividing by a zero step
            // length.
            if (stepDist > 1e-4f && Sweep(origin, step / stepDist, stepDist, out RaycastHit hit, out HurtBox hurtBox))
            {
                if (hurtBox)
                {
                    HitEnemy(origin, hit, hurtBox);
                    // The nail is stuck by HitEnemy, so no position update follows.
                    return;
                }

                // Hit a wall while under magnet control: the nail bounces (up to MaxBounces);
                // otherwise it sticks there.
                if (Magnets.Count > 0 && _bounces < MaxBounces)
                {
                    _bounces++;
                    Velocity = Vector3.Reflect(Velocity, hit.normal) * BounceDamping;
                    // Pushing the point 0.05 off the surface keeps the next step's ray from
                    // starting inside the wall and hitting it again.
                    _position = hit.point + hit.normal * 0.05f;
                    transform.position = _position;
                    return;
                }

                StickTo(hit.point, hit.collider.transform, null);
                return;
            }

            _position = origin + step;
            // The visual offset from the gun tip blends away, so the nail soon travels on its true track.
            float blend = 1f - Mathf.Clamp01(_age / VisualBlendTime);
            transform.position = _position + _visualOffset * blend;
            if (Velocity.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(-Velocity);
        }

        private void UpdateMagnets()
        {
            Vector3 point = _position;

            // Iterating backwards lets RemoveAt run inside the loop without skipping entries.
            for (int i = Magnets.Count - 1; i >= 0; i--)
            {
                var mag = Magnets[i];
                if (!mag || !mag.Contains(point))
                {
                    if (mag)
                        mag.Release(this);
                    Magnets.RemoveAt(i);
                }
            }

            foreach (var mag in V1Magnet.Active)
            {
                // Contains keeps a magnet from being caught twice, which would double its pull.
                if (!mag || Magnets.Contains(mag) || !mag.Contains(point))
                    continue;

                Magnets.Add(mag);
                mag.Catch(this);
            }
        }

        private bool Sweep(Vector3 origin, Vector3 direction, float distance, out RaycastHit result, out HurtBox hurtBox)
        {
            result = default;
            hurtBox = null;
            int worldMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;

            // Triggers are included so trigger hurtboxes register; trigger world colliders are
            // filtered out below.
            RaycastHit[] hits = Physics.RaycastAll(origin, direction, distance, worldMask, QueryTriggerInteraction.Collide);
            // RaycastAll returns hits in no set order, so they are sorted to take the nearest
            // valid one.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (var h in hits)
            {
                var hb = h.collider.GetComponent<HurtBox>();
                if (hb)
                {
                    if (hb.healthComponent && hb.healthComponent.alive
                        && hb.healthComponent.gameObject != Owner
                        && hb.teamIndex != _team)
                    {
                        result = h;
                        hurtBox = hb;
                        return true;
                    }
                    // Hurtboxes of the owner, allies or dead bodies are passed through rather than
                    // blocking the nail.
                    continue;
                }

                if ((LayerIndex.world.mask & (1 << h.collider.gameObject.layer)) != 0 && !h.collider.isTrigger)
                {
                    result = h;
                    return true;
                }
            }

            return false;
        }

        private void HitEnemy(Vector3 origin, RaycastHit hit, HurtBox hurtBox)
        {
            HealthComponent enemy = hurtBox.healthComponent;

            // Each enemy takes the (scaled) burst damage once per burst, no matter how many nails connect.
            bool firstHit = Burst == null || Burst.Damaged.Add(enemy);
            if (firstHit)
            {
                // Real HitInfo, attributed to the player: kill credit, stats and items all work.
                CharacterBody ownerBody = Owner ? Owner.GetComponent<CharacterBody>() : null;
                // aimVector falls back to the flight direction when the hit point sits on the
                // origin, since normalizing a zero vector gives zero.
                Vector3 toTarget = hit.point - origin;
                ModDamageTypes.WithDamageType(new BulletAttack
                {
                    owner = Owner,
                    weapon = Owner,
                    origin = origin,
                    aimVector = toTarget.sqrMagnitude > 1e-4f ? toTarget.normalized : Velocity.normalized,
                    minSpread = 0f,
                    maxSpread = 0f,
                    bulletCount = 1,
                    damage = (ownerBody ? ownerBody.damage : 12f) * _damageCoefficient * (Burst != null ? Burst.Multiplier : 1f),
                    damageType = new DamageTypeCombo(_heated ? DamageType.IgniteOnHit : DamageType.Generic, DamageTypeExtended.Generic, Burst != null ? DamageSource.Secondary : DamageSource.Primary),
                    isCrit = _crit,
                    force = 100f,
                    procCoefficient = Burst != null ? 1f : ProcCoefficient,
                    radius = 0.15f,
                    maxDistance = toTarget.magnitude + 0.5f,
                    smartCollision = true,
                    hitEffectPrefab = ModAssets.UkBulletSparkEffect ? ModAssets.UkBulletSparkEffect : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkCommando")
                }, ModDamageTypes.NailBloodDamageType).Fire();
            }

            StickTo(hit.point, hurtBox.transform, enemy);

            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Stick, hit.point, Vector3.zero);
        }

        private void StickTo(Vector3 point, Transform surface, HealthComponent body)
        {
            Stuck = true;
            // _age restarts so StuckLifetime counts from the moment of sticking.
            _age = 0f;

            foreach (var mag in Magnets)
                if (mag) mag.Release(this);
            Magnets.Clear();

            // Enemy bodies are animated: embed the nail in the surface and let it follow.
            transform.position = point;
            // worldPositionStays keeps the nail where it hit while it follows the parent's
            // animation from then on.
            transform.SetParent(surface, true);

            foreach (var trail in GetComponentsInChildren<TrailRenderer>(true))
                trail.emitting = false;

            if (body)
            {
                _stuckIn = body;
                // A missing key leaves count 0, so the first nail in a body stores 1.
                NailsIn.TryGetValue(body, out int count);
                NailsIn[body] = count + 1;
            }
        }

        private void Unstick()
        {
            if (!_stuckIn)
                return;

            if (NailsIn.TryGetValue(_stuckIn, out int count))
            {
                // The entry is removed at zero so NailsIn holds only bodies that still contain
                // nails.
                if (count <= 1) NailsIn.Remove(_stuckIn);
                else NailsIn[_stuckIn] = count - 1;
            }
            _stuckIn = null;
        }

        /// <summary>Shows an electric flash on every nail stuck in the body.</summary>
        public static void ZapNailsIn(HealthComponent body)
        {
            foreach (var nail in Active)
                if (nail && nail._stuckIn == body)
                    V1Vfx.SpawnFlash(nail.transform.position, V1Electricity.ElectricColor, 0.25f, 0.5f, nail.transform);
        }

        /// <summary>Destroys every nail stuck in the body.</summary>
        public static void DestroyNailsIn(HealthComponent body)
        {
            // ToArray because destroying nails removes them from Active through OnDisable during
            // the loop.
            foreach (var nail in Active.ToArray())
                if (nail && nail._stuckIn == body)
                    UnityEngine.Object.Destroy(nail.gameObject);

            // Removed outright too, in case a count outlived its nails.
            NailsIn.Remove(body);
        }

        public void Launch(Vector3 velocity, V1NailBurst burst)
        {
            _visualOffset = Vector3.zero; // flying nails track the line of sight
            Velocity = velocity;
            Burst = burst;
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Redirect, _position, velocity);
            // Restarting _age gives a relaunched nail a fresh FreeLifetime.
            _age = 0f;
        }
    }

    /// <summary>
    /// One nail burst: its nails deal a damage multiplier based on the burst size and share a
    /// single hit per enemy.
    /// </summary>
    public class V1NailBurst
    {
        public readonly float Multiplier;
        public readonly HashSet<HealthComponent> Damaged = new HashSet<HealthComponent>();

        /// <summary>
        /// nails / 2 is integer division: 5 nails give 2, and 1 nail gives 0, raised to 1.
        /// </summary>
        public V1NailBurst(int nails) => Multiplier = Mathf.Max(1f, nails / 2);
    }
}
