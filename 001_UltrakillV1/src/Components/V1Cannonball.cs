using System.Collections.Generic;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The S.R.S. cannonball, simulated where its owner has authority and mirrored to the other
    /// machines through V1Network (MirrorKind.Cannonball). It falls under gravity and hits enemies
    /// for up to DamageCoefficient, scaled by its speed, bouncing off one that lives through it. A
    /// punch sends it straight at full speed for double damage, a shot blows it up in a big
    /// explosion, and on the ground it breaks and launches the enemies standing around it.
    /// </summary>
    public class V1Cannonball : V1Explosive
    {
        public const float Lifetime = 20f;
        public const float Gravity = 20.8f;          // 40 in ULTRAKILL units of 0.52
        public const float Radius = 0.52f;
        public const float DamageCoefficient = 12.5f;
        public const float FullSpeed = 78f;          // a full windup: 150 × 0.52
        public const float PunchMultiplier = 2f;
        public const float BounceSpeed = 0.5f;       // share of its speed kept off an enemy
        public const float LaunchRadius = 5.2f;

        /// <summary>Every live cannonball, whoever owns it; callers filter by Owner.</summary>
        public static readonly List<V1Cannonball> Owned = new List<V1Cannonball>();

        public GameObject Owner;
        public int MirrorId;

        private TeamIndex _team;
        private bool _crit;
        private Vector3 _position;
        private Vector3 _velocity;
        private float _age;
        private bool _straight;          // punched: no gravity until it bounces
        private bool _punched;
        private bool _gone;
        private HealthComponent _lastHit; // the enemy it bounced off is not hit again

        public static V1Cannonball Spawn(GameObject owner, Vector3 origin, Vector3 velocity, bool crit)
        {
            var template = ModAssets.UkCannonballTemplate;
            var go = template ? Object.Instantiate(template, origin, Quaternion.identity) : new GameObject("V1Cannonball");
            go.transform.position = origin;
            go.SetActive(true);
            foreach (var trail in go.GetComponentsInChildren<TrailRenderer>(true)) trail.Clear();

            var ball = go.AddComponent<V1Cannonball>();
            ball.Owner = owner;
            ball._team = TeamComponent.GetObjectTeam(owner);
            ball._crit = crit;
            ball._position = origin;
            ball._velocity = velocity;
            ball.MirrorId = V1Network.NextId();
            V1Network.SpawnMirror(owner, ball.MirrorId, V1Network.MirrorKind.Cannonball, origin, velocity);
            return ball;
        }

        protected override void OnEnable() { base.OnEnable(); Owned.Add(this); }
        protected override void OnDisable() { base.OnDisable(); Owned.Remove(this); }

        public override bool Targetable => !_gone;

        public override Vector3 Center => _position;

        // A shot blows the ball up: a rocket's blast is 600% of the owner's damage, the big one
        // 20/14 of that.
        public override void Detonate(GameObject attacker, Hit hit)
        {
            if (_gone) return;
            var body = Owner ? Owner.GetComponent<CharacterBody>() : null;
            V1Explosions.RequestExplosion(Owner, _position, V1Explosions.RadiusForUkSize(V1Explosions.UkBigExplosionSize),
                (body ? body.damage : 12f) * 6f * V1Explosions.UkBigExplosionDamage, _crit, true, 0f, DamageSource.Secondary);
            End();
        }

        public bool InPunchReach(Vector3 point, float radius) =>
            !_gone && (_position - point).sqrMagnitude <= (radius + Radius) * (radius + Radius);

        // The punched ball flies straight along the aim, at least at full speed.
        public void Punch(Ray aimRay)
        {
            if (_gone) return;
            _punched = true;
            _straight = true;
            _lastHit = null;
            _velocity = aimRay.direction.normalized * Mathf.Max(FullSpeed, _velocity.magnitude);
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Redirect, _position, _velocity);
        }

        private void FixedUpdate()
        {
            if (_gone) return;
            float dt = Time.fixedDeltaTime;
            _age += dt;
            // An expired ball is removed without a blast.
            if (_age > Lifetime) { End(); return; }

            if (!_straight) _velocity += Vector3.down * (Gravity * dt);
            Vector3 move = _velocity * dt;
            float distance = move.magnitude;
            if (distance > 1e-4f && Sweep(move / distance, distance, out var hit, out var hurtBox))
            {
                // The ball stops where the sweep touched.
                _position += move / distance * hit.distance;
                transform.position = _position;
                if (hurtBox) HitEnemy(hurtBox, hit.normal);
                else Land(hit.point);
                return;
            }
            _position += move;
            transform.position = _position;
        }

        // The nearest living enemy or solid world surface on this step's path.
        private bool Sweep(Vector3 direction, float distance, out RaycastHit result, out HurtBox hurtBox)
        {
            result = default;
            hurtBox = null;
            var hits = Physics.SphereCastAll(_position, Radius, direction, distance,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
            {
                var box = hit.collider.GetComponent<HurtBox>();
                if (box)
                {
                    var health = box.healthComponent;
                    if (!health || !health.alive || health.gameObject == Owner || box.teamIndex == _team || health == _lastHit)
                        continue;
                    hurtBox = box;
                }
                else if ((LayerIndex.world.mask & (1 << hit.collider.gameObject.layer)) == 0 || hit.collider.isTrigger)
                    continue;
                result = hit;
                return true;
            }
            return false;
        }

        // Damage grows with speed up to DamageCoefficient; an enemy still alive here sends the
        // ball back with half its speed, under gravity again.
        private void HitEnemy(HurtBox hurtBox, Vector3 normal)
        {
            var victim = hurtBox.healthComponent;
            var body = Owner ? Owner.GetComponent<CharacterBody>() : null;
            Vector3 direction = _velocity.normalized;
            new BulletAttack
            {
                owner = Owner,
                weapon = gameObject,
                origin = _position - direction * Radius,
                aimVector = direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = (body ? body.damage : 12f) * DamageCoefficient * Mathf.Clamp01(_velocity.magnitude / FullSpeed) * (_punched ? PunchMultiplier : 1f),
                damageType = (DamageTypeCombo)DamageSource.Secondary,
                isCrit = _crit,
                force = 1000f,
                procCoefficient = 1f,
                radius = Radius,
                maxDistance = Radius * 3f,
                smartCollision = false,
                stopperMask = 0,
                filterCallback = (BulletAttack bullet, ref BulletAttack.BulletHit info) => info.hitHurtBox && info.hitHurtBox.healthComponent == victim
            }.Fire();
            ModSounds.Play(ModSounds.CannonballHit, gameObject);

            _lastHit = victim;
            if (!victim.alive) return;
            _velocity = Vector3.Reflect(_velocity, normal) * BounceSpeed;
            _straight = false;
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Redirect, _position, _velocity);
        }

        // Dropped on the ground, the ball breaks and throws the grounded enemies around it upward.
        private void Land(Vector3 point)
        {
            V1SlamLaunch.Request(Owner, point, LaunchRadius, 1f);
            if (ModAssets.UkCannonballBreakEffect)
                EffectManager.SpawnEffect(ModAssets.UkCannonballBreakEffect, new EffectData { origin = point }, true);
            End();
        }

        private void End()
        {
            _gone = true;
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, _position);
            Destroy(gameObject);
        }
    }
}
