using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UltrakillV1.Modules;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The UK Shotgun's shell: a simulated projectile that flies where the gun points. It spawns at the
    /// barrel and travels straight; a shell still in the air can be boosted, sending it off along a new
    /// direction as a bigger, faster ball.
    ///
    /// Motion is stepped here and collision is one sphere sweep per step. A boosted ball explodes on contact
    /// and at the end of its life; a normal shell does not.
    /// </summary>
    public class V1ShotgunPellet : MonoBehaviour
    {
        public const float UkSpeed = 75f;
        public const float UkSpeedRandomizer = 10f;
        public const float UkRadius = 0.5f;
        // How long a pellet flies before it is ended.
        public const float Lifetime = 5f;

        // A boost doubles its speed and quadruples its radius.
        public const float BoostSpeedMultiplier = 2f;
        public const float BoostRadiusMultiplier = 4f;

        // A normal shell is drawn from the muzzle and blended onto its real path over this time.
        public const float VisualBlendTime = 0.1f;

        // The warm tint a boosted ball wears.
        public static readonly Color BoostColor = new Color(1f, 0.35f, 0f);

        public static readonly List<V1ShotgunPellet> Active = new List<V1ShotgunPellet>();

        /// <summary>The player that fired it. It never hits its own shooter.</summary>
        public GameObject Owner { get; private set; }

        public bool Boosted { get; private set; }

        /// <summary>Where it is right now.</summary>
        public Vector3 Position => _position;

        /// <summary>The id of this ball's mirror on other clients.</summary>
        public int MirrorId;

        private TeamIndex _team;
        private Vector3 _velocity;
        private Vector3 _position;
        private Vector3 _visualOffset;
        private float _damage;
        private float _procCoefficient;
        private bool _crit;
        private float _age;
        private float _radius = 0.26f;
        private bool _done;

        /// <summary>Fires one shell from <paramref name="position"/> along <paramref name="direction"/>.</summary>
        public static V1ShotgunPellet Spawn(GameObject owner, Vector3 position, Vector3 direction,
            float damage, float procCoefficient, bool crit)
        {
            // Speed is (75 ± 10) × 0.52, so 33.8 to 44.2 units per second; at 75 it is 39.
            Vector3 velocity = direction.normalized
                               * ((UkSpeed + Random.Range(-UkSpeedRandomizer, UkSpeedRandomizer)) * 0.52f);

            GameObject visual = CreateVisual(position, velocity, false);
            V1ShotgunPellet pellet = visual.AddComponent<V1ShotgunPellet>();
            pellet.Owner = owner;
            pellet._team = TeamComponent.GetObjectTeam(owner);
            pellet._velocity = velocity;
            pellet._position = position;
            pellet._damage = damage;
            pellet._procCoefficient = procCoefficient;
            pellet._crit = crit;

            // The local shooter sees the shell leave the viewmodel's muzzle; it blends onto its real path.
            Transform muzzle = V1ViewmodelController.LocalMuzzle;
            if (muzzle && owner && owner.GetComponent<V1ViewmodelController>())
            {
                // Only the shooter with a viewmodel gets an offset; everyone else draws the shell
                // on its real path from the start.
                pellet._visualOffset = muzzle.position - position;
            }
            visual.transform.position = position + pellet._visualOffset;

            // A fresh id per shell lets the later Stop or Remove event find this exact mirror.
            pellet.MirrorId = V1Network.NextId();
            V1Network.SpawnMirror(owner, pellet.MirrorId, V1Network.MirrorKind.Pellet, position, velocity);
            return pellet;
        }

        /// <summary>
        /// Builds a shell's appearance from the pellet template, or a bare object with a flash when there is
        /// none. Used both by the shooter's shell and by the mirrors on other clients.
        /// </summary>
        public static GameObject CreateVisual(Vector3 position, Vector3 velocity, bool boosted)
        {
            GameObject template = ModAssets.UkShotgunPelletTemplate;
            // LookRotation on a zero vector is invalid, so a near-zero velocity keeps the identity
            // rotation.
            Quaternion look = velocity.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(velocity) : Quaternion.identity;
            GameObject visual = template
                ? Object.Instantiate(template, position, look)
                : new GameObject("V1ShotgunPellet");
            // Set again after instantiation so both branches end up placed the same way.
            visual.transform.position = position;

            // The shell is moved by hand, so any physics the template brings is removed.
            foreach (Rigidbody body in visual.GetComponentsInChildren<Rigidbody>(true))
            {
                Object.Destroy(body);
            }
            foreach (Collider colliderAsset in visual.GetComponentsInChildren<Collider>(true))
            {
                Object.Destroy(colliderAsset);
            }
            // Activated only after physics is stripped, so a template's body never simulates for a
            // frame.
            visual.SetActive(true);

            // A trail left over from where the shell was created would read as it being jerked forward.
            foreach (TrailRenderer trail in visual.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.Clear();
            }

            // Without a template, a flash stands in for the shell.
            if (!template)
            {
                V1Vfx.SpawnFlash(position, boosted ? BoostColor : Color.white, 0.3f, 5f, visual.transform);
            }

            if (boosted)
            {
                Tint(visual);
            }

            return visual;
        }

        /// <summary>Colours a ball the boost colour.</summary>
        public static void Tint(GameObject pellet)
        {
            foreach (Renderer meshRenderer in pellet.GetComponentsInChildren<Renderer>(true))
            {
                // Trails take a gradient rather than a material colour; it fades from opaque at
                // the head to clear at the tail.
                if (meshRenderer is TrailRenderer trail)
                {
                    Gradient gradient = new Gradient();
                    gradient.SetKeys(
                        new[] { new GradientColorKey(BoostColor, 0f), new GradientColorKey(BoostColor, 1f) },
                        new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                    trail.colorGradient = gradient;
                    continue;
                }

                // Reading materials gives this renderer its own copies, so the template's shared
                // materials keep their colour.
                foreach (Material material in meshRenderer.materials)
                {
                    if (material.HasProperty("_Color")) material.SetColor("_Color", BoostColor);
                    if (material.HasProperty("_TintColor")) material.SetColor("_TintColor", BoostColor);
                }
            }
            foreach (Light meshLight in pellet.GetComponentsInChildren<Light>(true))
            {
                meshLight.color = BoostColor;
            }
        }

        /// <summary>
        /// The owner's live, unboosted ball within <paramref name="radius"/> of <paramref name="center"/>
        /// that is nearest to <paramref name="from"/>, or null.
        /// </summary>
        public static V1ShotgunPellet FindPunchable(GameObject owner, Vector3 center, float radius, Vector3 from)
        {
            V1ShotgunPellet found = null;
            float nearest = float.MaxValue;
            foreach (V1ShotgunPellet candidate in Active)
            {
                // Destroyed, finished, already boosted and other players' balls cannot be struck;
                // each shell boosts at most once.
                if (!candidate || candidate._done || candidate.Boosted || candidate.Owner != owner)
                {
                    continue;
                }

                // Squared distances are compared throughout to avoid square roots; a radius of 3
                // admits up to 9.
                if ((candidate._position - center).sqrMagnitude > radius * radius)
                {
                    continue;
                }

                float distance = (candidate._position - from).sqrMagnitude;
                if (distance < nearest)
                {
                    found = candidate;
                    nearest = distance;
                }
            }

            return found;
        }

        /// <summary>
        /// Hit it again while it is still in flight and it gets bigger and faster, flying along
        /// <paramref name="direction"/>. Its life starts over and it explodes when it hits or when it ends.
        /// </summary>
        public void Boost(Vector3 direction, float explosionDamage, bool crit)
        {
            // A second boost or one after the end does nothing, so speed and radius multiply only
            // once.
            if (Boosted || _done)
            {
                return;
            }

            Boosted = true;
            // Speed is kept and doubled, only the direction changes; a 39 shell leaves at 78.
            _velocity = direction.normalized * (_velocity.magnitude * BoostSpeedMultiplier);
            // 0.26 becomes 1.04, widening the sweep so a boosted ball catches more.
            _radius *= BoostRadiusMultiplier;
            _damage = explosionDamage;
            _crit = crit;
            // Age reset gives the boosted ball a fresh full lifetime of 5 seconds.
            _age = 0f;
            // Muzzle blending is dropped so the ball sits exactly where it was struck.
            _visualOffset = Vector3.zero;
            transform.position = _position;
            transform.rotation = Quaternion.LookRotation(_velocity);
            Tint(gameObject);

            // Other clients' mirror of the normal shell is ended and a boosted one spawned on the new path.
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, _position, Vector3.zero);
            // A new id separates the boosted mirror from the one just ended.
            MirrorId = V1Network.NextId();
            V1Network.SpawnMirror(Owner, MirrorId, V1Network.MirrorKind.PelletBoosted, _position, _velocity);
        }

        /// <summary>
        /// The registry follows enable state, so a disabled pellet is never found by FindPunchable.
        /// </summary>
        private void OnEnable() => Active.Add(this);
        private void OnDisable() => Active.Remove(this);

        private void OnDestroy()
        {
            // Finish zeroes the id, so this only fires for a pellet destroyed before it hit or
            // expired.
            if (MirrorId != 0)
            {
                V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, _position, Vector3.zero);
            }
        }

        private void FixedUpdate()
        {
            // After Finish the object lingers for its trail; this stops it moving or hitting again
            // meanwhile.
            if (_done)
            {
                return;
            }

            float step = Time.fixedDeltaTime;
            _age += step;

            if (_age >= Lifetime)
            {
                // At the end of its life a boosted ball explodes; a normal shell just ends.
                if (Boosted)
                {
                    Explode(_position);
                }
                else
                {
                    Finish(_position);
                }
                return;
            }

            Vector3 displacement = _velocity * step;
            // The sweep runs before moving, so a hit this step ends the shell at the contact point
            // and it never passes through.
            if (Sweep(_position, displacement, out Vector3 point, out HurtBox hurtBox, out Vector3 normal))
            {
                if (Boosted)
                {
                    Explode(point);
                }
                else if (hurtBox)
                {
                    HitEnemy(point, hurtBox);
                }
                else
                {
                    HitWall(point, normal);
                }
                return;
            }

            _position += displacement;

            // Blends the drawn shell from the muzzle onto its real position.
            float blend = 1f - Mathf.Clamp01(_age / VisualBlendTime);
            transform.position = _position + (Boosted ? Vector3.zero : _visualOffset * blend);
        }

        private bool Sweep(Vector3 origin, Vector3 step, out Vector3 point, out HurtBox hurtBox, out Vector3 normal)
        {
            point = origin;
            hurtBox = null;
            normal = Vector3.up;

            float distance = step.magnitude;
            // A zero-length cast returns nothing useful and the division below would fail.
            if (distance < 0.0001f)
            {
                return false;
            }

            Vector3 direction = step / distance;
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            // Triggers are included so hurtboxes are found; plain world triggers are filtered out
            // below.
            RaycastHit[] hits = Physics.SphereCastAll(origin, _radius, direction, distance, mask,
                QueryTriggerInteraction.Collide);
            // SphereCastAll returns hits in no set order; sorting makes the first accepted hit the
            // nearest.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                HurtBox candidate = hit.collider.GetComponent<HurtBox>();
                if (candidate)
                {
                    // Your own hurtbox, a downed body, or a teammate does not catch it anywhere along the path.
                    if (!candidate.healthComponent
                        || !candidate.healthComponent.alive
                        || candidate.healthComponent.gameObject == Owner
                        || candidate.teamIndex == _team)
                    {
                        continue;
                    }

                    hurtBox = candidate;
                }
                else if (((LayerIndex.world.mask >> hit.collider.gameObject.layer) & 1) == 0 || hit.collider.isTrigger)
                {
                    continue;
                }

                // The sphere already overlapped at the start of the step, so there is no real hit point.
                point = hit.distance > 0f ? hit.point : origin;
                normal = hit.distance > 0f ? hit.normal : -direction;
                return true;
            }

            return false;
        }

        private void HitEnemy(Vector3 point, HurtBox hurtBox)
        {
            BulletAttack attack = new BulletAttack
            {
                owner = Owner,
                weapon = Owner,
                origin = _position,
                aimVector = (point - _position).sqrMagnitude > 0.0001f
                    ? (point - _position).normalized
                    : _velocity.normalized,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = _damage,
                damageType = DamageSource.Primary,
                force = 300f,
                isCrit = _crit,
                procCoefficient = _procCoefficient,
                radius = _radius,
                maxDistance = Vector3.Distance(_position, point) + _radius + 0.5f,
                smartCollision = true,
                hitEffectPrefab = ModAssets.UkBulletSparkEffect
                    ? ModAssets.UkBulletSparkEffect
                    : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkCommandoShotgun")
            };
            ModDamageTypes.WithDamageType(attack, ModDamageTypes.ShotgunBloodDamageType)
                .Fire();

            Finish(point);
        }

        private void HitWall(Vector3 point, Vector3 normal)
        {
            GameObject spark = ModAssets.UkBulletSparkEffect
                ? ModAssets.UkBulletSparkEffect
                : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkCommandoShotgun");
            if (spark)
            {
                EffectManager.SpawnEffect(spark,
                    new EffectData { origin = point, rotation = Util.QuaternionSafeLookRotation(normal) }, true);
            }

            Finish(point);
        }

        private void Explode(Vector3 point)
        {
            if (Owner)
            {
                // Without a live owner no explosion is requested, but the ball still finishes.
                V1Explosions.RequestExplosion(Owner, point, 7f,
                    _damage, _crit, false, 0.35f, DamageSource.Primary, V1Explosions.Flags.None);
            }

            Finish(point);
        }

        private void Finish(Vector3 point)
        {
            _done = true;
            _position = point;
            transform.position = point;

            // The shell goes wherever it hit; the mirror is told to stop there rather than keep flying.
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Stop, point, Vector3.zero);
            // Zeroing the id keeps OnDestroy from sending a Remove after the Stop.
            MirrorId = 0;

            // Hide the shell, let its trail finish at the end of the path, and tidy up.
            float lag = 0.05f;
            foreach (Renderer geometry in GetComponentsInChildren<Renderer>(true))
            {
                if (geometry is TrailRenderer trail)
                {
                    lag = Mathf.Max(lag, trail.time);
                }
                else
                {
                    geometry.enabled = false;
                }
            }
            foreach (Light glow in GetComponentsInChildren<Light>(true))
            {
                glow.enabled = false;
            }

            Object.Destroy(gameObject, lag + 0.05f);
        }
    }
}
