/*
 * Tossed coins fly under their own gravity, can be struck by shots, punches and enemy fire, and
 * then send the hit on to another coin, an explosive core or an enemy. Every enabled coin sits in
 * the static ActiveCoins list, which the ray queries and the coin-to-coin chaining search. Toss,
 * or the respawn inside Punch, sets Owner and velocity before Mirror creates the networked copy.
 * HitByShot freezes the coin and starts the Reflect coroutine, which calls ReflectOnce one or two
 * times and then destroys the coin. A single CoinShot and a rising Power value pass along a chain
 * of coins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;
using UltrakillV1.Modules;

namespace UltrakillV1.Components
{
    public class CoinController : MonoBehaviour
    {
        /// <summary>
        /// ReflectOnce branches on this: Railcannon and Railgun have their own handlers, Revolver
        /// ends in a plain ricochet bullet, and Piercing and Deflected end in a piercing beam.
        /// </summary>
        public enum ShotKind { Revolver, Piercing, Deflected, Railcannon, Railgun }
        /// <summary>
        /// One instance travels down the whole chain of coins, so BeenHit keeps growing across
        /// every reflection of the same shot and later coins skip bodies that were already hit.
        /// </summary>
        public class CoinShot
        {
            public GameObject Attacker;
            public ShotKind Kind;
            public float BeamDamage;
            /// <summary>
            /// FindTarget takes this body first if it is still among the remaining candidates;
            /// chargebacks set it to the shooter.
            /// </summary>
            public GameObject PreferredTarget;
            public bool Crit;
            public DamageSource Source = DamageSource.Secondary;
            public readonly HashSet<HealthComponent> BeenHit = new HashSet<HealthComponent>();
        }
        public GameObject Owner;
        /// <summary>
        /// Assigned in Mirror and reused by the Break and Remove events, so those events reach the
        /// same networked copy.
        /// </summary>
        public int MirrorId;
        /// <summary>
        /// Scales ricochet and beam damage; each chained coin gets at least one more than the coin
        /// that hit it.
        /// </summary>
        public float Power = 2f;
        private Rigidbody _rigidbody;
        /// <summary>
        /// Counts down at ten times real time while the coin is nearly still, so about 0.1 s at
        /// rest breaks it; it resets to 1 whenever the coin moves again.
        /// </summary>
        private float _stuckTimer = 1f;
        private Transform _visual;
        private float _age;
        private bool _flashed;
        private bool _charged;
        public const float HitRadius = 1.5f;
        public const float LifetimeSeconds = 5f;
        public const float HittableAfter = 0.1f;
        public const float SplitFlashStart = 0.35f;
        public const float SplitFlashEnd = 0.417f;
        public const float ChargedAfter = 1.0f;
        public const float ReflectDelay = 0.1f;
        public const float SplitDelay = 0.05f;
        public const float CoreRange = 52f;
        public const float RicochetRange = 520f;
        public const float BasePower = 2f;
        public const float PunchTerrainPowerCap = 5f;
        public const float UkDamageCoefficient = 2.5f;
        public const float PiercingPowerBonus = 0.125f;
        public const float ChargebackMultiplier = 5f;
        public const float PopUpSpeed = 13f;
        public const float TossForwardSpeed = 10.4f;
        public const float TossUpSpeed = 7.8f;
        public const float Gravity = 20.8f;
        /// <summary>
        /// 1.5 turns per second × 360 × 2 = 1080 degrees per second.
        /// </summary>
        public const float SpinSpeed = 1.5f * 360f * 2f;
        public static readonly Color FlashColor = new Color(1f, 0.25f, 0.2f);
        public static readonly Color ChargedColor = new Color(1f, 0.95f, 0.7f);
        public static readonly List<CoinController> ActiveCoins = new List<CoinController>();
        /// <summary>
        /// Remote coins only count on the server, because TryChargeback searches them only while
        /// NetworkServer.active is true.
        /// </summary>
        public static bool AnyCoins => ActiveCoins.Count > 0 || (NetworkServer.active && V1RemoteProjectile.Coins.Count > 0);
        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _visual = transform.Find("Visual");
        }
        private void OnEnable() { ActiveCoins.Add(this); }
        private void OnDisable() { ActiveCoins.Remove(this); }
        /// <summary>
        /// Runs for every way the coin goes away (lifetime, landing, reflection, punch), so the
        /// networked copy is always told to remove itself.
        /// </summary>
        private void OnDestroy() { V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, transform.position); }
        /// <summary>
        /// Draws a fresh id and spawns the copy with the current position and velocity, so it has
        /// to run after those are set, as Toss and Punch do.
        /// </summary>
        private void Mirror() { MirrorId = V1Network.NextId(); V1Network.SpawnMirror(Owner, MirrorId, V1Network.MirrorKind.Coin, transform.position, _rigidbody ? _rigidbody.velocity : Vector3.zero); }
        private void Update()
        {
            _age += Time.deltaTime;
            // A coin that has been shot is not expired, so its delayed reflections can still run.
            if (_age >= LifetimeSeconds && !Shot) Destroy(gameObject);
            if (Shot || Landed) return;
            if (_visual) _visual.Rotate(Vector3.right, SpinSpeed * Time.deltaTime, Space.Self);
            // The red glint marks the start of the double-hit window; the charged glint at 1 s
            // lasts 4 s.
            if (!_flashed && _age >= SplitFlashStart) { _flashed = true; Glint(FlashColor, 0.117f); }
            if (!_charged && _age >= ChargedAfter) { _charged = true; Glint(ChargedColor, 4f); }
            // The stuck check only applies after HittableAfter, to a non-kinematic body moving
            // slower than 1 unit/s.
            if (_age >= HittableAfter && _rigidbody && !_rigidbody.isKinematic && _rigidbody.velocity.magnitude < 1f)
            {
                _stuckTimer -= Time.deltaTime * 10f;
                if (_stuckTimer <= 0f) Break();
            }
            else _stuckTimer = 1f;
        }
        private void FixedUpdate()
        {
            // ForceMode.Acceleration makes the 20.8 units/s² pull the same for any mass.
            if (_rigidbody && !_rigidbody.isKinematic) _rigidbody.AddForce(Vector3.down * Gravity, ForceMode.Acceleration);
        }
        private void Glint(Color color, float duration)
        {
            // The template effect lasts at most 0.3 s, while the V1Vfx flash keeps the full
            // duration.
            if (ModAssets.UkCoinFlashTemplate) ModAssets.SpawnLocalEffect(ModAssets.UkCoinFlashTemplate, transform.position, Quaternion.identity, transform, Mathf.Min(duration, 0.3f));
            V1Vfx.SpawnFlash(transform.position, color, 0.5f, duration, transform);
        }
        /// <summary>
        /// Velocity is forward × 10.4 + up × 7.8 + the player's velocity; a thrower standing still
        /// and aiming level sends the coin 10.4 ahead and 7.8 up. Owner collisions are ignored
        /// first so the coin does not bump into its thrower.
        /// </summary>
        public void Toss(GameObject owner, Vector3 origin, Vector3 forward, Vector3 playerVelocity)
        {
            Owner = owner;
            transform.position = origin;
            IgnoreOwnerCollision();
            if (_rigidbody)
            {
                _rigidbody.velocity = forward * TossForwardSpeed + Vector3.up * TossUpSpeed + playerVelocity;
            }
            Mirror();
        }
        private void IgnoreOwnerCollision()
        {
            Collider mine = GetComponent<Collider>();
            if (!mine || !Owner) return;
            Collider[] theirs = Owner.GetComponentsInChildren<Collider>();
            foreach (Collider c in theirs) Physics.IgnoreCollision(mine, c);
        }
        public bool Landed { get; private set; }
        public bool Shot { get; private set; }
        private void OnCollisionEnter(Collision collision)
        {
            if (Landed || Shot) return;
            // Only world-layer contacts break the coin; touching characters or other layers does
            // nothing.
            if ((LayerIndex.world.mask & (1 << collision.gameObject.layer)) == 0) return;
            Break();
        }
        /// <summary>
        /// Setting Landed blocks further hits and a second Break; the object stays for one more
        /// second before it is destroyed.
        /// </summary>
        private void Break()
        {
            if (Landed) return;
            Landed = true;
            V1Vfx.SpawnFlash(transform.position, ModAssets.RicochetColor, 0.25f, 0.15f);
            Destroy(gameObject, 1f);
        }
        public bool CanBeHit => !Shot && !Landed && _age >= HittableAfter;
        public bool Charged => _charged;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the value is 2 when age is in [0.35, 0.417) or age
        /// ≥ 1. Age 0.4 gives 2, age 0.5 gives 1, age 1.2 gives 2.
        /// </summary>
        public int HitTimes => _age >= SplitFlashStart && _age < SplitFlashEnd || _age >= ChargedAfter ? 2 : 1;
        /// <summary>
        /// Projects each coin onto the ray and keeps it if it is ahead, closer than the current
        /// best, within 1.5 of the line and not blocked by world geometry. Because distance shrinks
        /// to each accepted coin, the result is the nearest coin along the ray; distance stays at
        /// maxDistance if none qualifies.
        /// </summary>
        public static CoinController FindOnRay(Ray ray, float maxDistance, out float distance)
        {
            CoinController best = null; distance = maxDistance;
            Vector3 direction = ray.direction.normalized;
            foreach (CoinController c in ActiveCoins)
            {
                if (!c || !c.CanBeHit) continue;
                Vector3 to = c.transform.position - ray.origin;
                float along = Vector3.Dot(to, direction);
                if (along < 0f || along > distance) continue;
                // The squared perpendicular offset is compared with 1.5² = 2.25; a coin 1.2 off
                // the line (1.44) passes.
                if ((to - direction * along).sqrMagnitude > HitRadius * HitRadius) continue;
                if (Physics.Linecast(ray.origin, c.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                best = c; distance = along;
            }
            return best;
        }
        public static CoinController FindOnRay(Ray ray, float maxDistance) => FindOnRay(ray, maxDistance, out _);
        /// <summary>
        /// Returns the closest other hittable coin with a clear world line from this coin, or null.
        /// </summary>
        private CoinController FindNextCoin()
        {
            CoinController best = null; float bestDistance = float.MaxValue;
            foreach (CoinController c in ActiveCoins)
            {
                if (!c || c == this || !c.CanBeHit) continue;
                float d = Vector3.Distance(transform.position, c.transform.position);
                if (d >= bestDistance) continue;
                if (Physics.Linecast(transform.position, c.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                best = c; bestDistance = d;
            }
            return best;
        }
        private V1Explosive FindCore(GameObject attacker)
        {
            // Without an attacker the search point falls back to the coin itself; the search
            // radius is CoreRange, 52.
            Vector3 search = attacker ? attacker.transform.position : transform.position;
            return V1Explosive.FindNear(transform.position, search, CoreRange);
        }
        /// <summary>
        /// Searches enemies of the attacker's team in every direction within 520 that are in line
        /// of sight, sorted by distance, with the attacker excluded. It then drops dead hurtboxes
        /// and bodies this shot already hit, prefers PreferredTarget, and swaps the pick for its
        /// weak point.
        /// </summary>
        private HurtBox FindTarget(GameObject attacker, CoinShot shot)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = transform.position,
                searchDirection = Vector3.up,
                maxAngleFilter = 180f,
                minDistanceFilter = 0f,
                maxDistanceFilter = RicochetRange,
                teamMaskFilter = TeamMask.GetEnemyTeams(TeamComponent.GetObjectTeam(attacker)),
                filterByLoS = true,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(attacker);
            List<HurtBox> results = search.GetResults().Where(h => h && h.healthComponent && h.healthComponent.alive).ToList();
            // OrderByDescending on a bool puts bosses and champions first. LINQ ordering is
            // stable, so the result is the nearest boss, then the nearest non-boss.
            results = results.OrderByDescending(h => IsBoss(h)).ToList();
            if (shot != null) results = results.Where(h => !shot.BeenHit.Contains(h.healthComponent)).ToList();
            HurtBox chosen = null;
            if (shot != null && shot.PreferredTarget)
                chosen = results.FirstOrDefault(h => h.healthComponent.gameObject == shot.PreferredTarget);
            if (!chosen) chosen = results.FirstOrDefault();
            return WeakPoint(chosen);
        }
        private static bool IsBoss(HurtBox hurtBox) { CharacterBody body = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.body : null; return (bool)body && (body.isBoss || body.isChampion); }
        /// <summary>
        /// Returns the first hurtbox in the group flagged isSniperTarget, or the given hurtbox if
        /// there is none.
        /// </summary>
        private static HurtBox WeakPoint(HurtBox target)
        {
            if (!target || !target.hurtBoxGroup) return target;
            foreach (HurtBox h in target.hurtBoxGroup.hurtBoxes) if (h && h.isSniperTarget) return h;
            return target;
        }
        public void HitByShot(CoinShot shot)
        {
            if (Shot || Landed) return;
            // Rail shots reflect once regardless of when they hit; other kinds use the
            // timing-based HitTimes.
            int hitTimes = shot.Kind == ShotKind.Railcannon || shot.Kind == ShotKind.Railgun ? 1 : HitTimes;
            Shot = true;
            // Freezing the coin keeps each delayed reflection starting from the point where it was
            // struck.
            if (_rigidbody) { _rigidbody.velocity = Vector3.zero; _rigidbody.isKinematic = true; }
            ModSounds.Play(ModSounds.CoinRicochet, gameObject);
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Break, transform.position);
            Color color = shot.Kind == ShotKind.Deflected ? FlashColor : (shot.Kind == ShotKind.Railcannon || shot.Kind == ShotKind.Railgun ? V1Electricity.ElectricColor : ModAssets.RicochetColor);
            V1Vfx.SpawnFlash(transform.position, color, 0.7f, 0.1f);
            StartCoroutine(Reflect(shot, hitTimes));
        }
        /// <summary>
        /// Reflections happen 0.1 s after the hit and then 0.05 s apart: a double hit fires at 0.1
        /// s and 0.15 s, then the coin is destroyed.
        /// </summary>
        private IEnumerator Reflect(CoinShot shot, int hitTimes)
        {
            yield return new WaitForSeconds(ReflectDelay);
            for (int i = 0; i < hitTimes; i++)
            {
                if (i > 0) yield return new WaitForSeconds(SplitDelay);
                ReflectOnce(shot);
            }
            Destroy(gameObject);
        }
        private void ReflectOnce(CoinShot shot)
        {
            Vector3 position = transform.position;
            // Falls back to the coin's owner when the shot carries no attacker.
            GameObject attacker = shot.Attacker ? shot.Attacker : Owner;
            if (shot.Kind == ShotKind.Railcannon) { ReflectRailcannon(shot, attacker, position); return; }
            if (shot.Kind == ShotKind.Railgun) { ReflectRailgun(shot, attacker, position); return; }
            // Priority order is another coin, then an explosive core, then an enemy, then a random
            // direction.
            CoinController nextCoin = FindNextCoin();
            if (nextCoin)
            {
                // With Mathf.Max, a chain of three fresh coins runs Power 2, 3, 4, and a coin that
                // already holds a higher value keeps it.
                nextCoin.Power = Mathf.Max(nextCoin.Power, Power + 1f);
                // Revolver chains only draw a tracer between coins, so their damage comes from the
                // last coin's ricochet. Beam kinds damage anything along each leg.
                if (shot.Kind == ShotKind.Revolver) SpawnTracer(ModAssets.CoinRicochetTracer, position, nextCoin.transform.position);
                else FireBeam(shot, attacker, position, nextCoin.transform.position - position, Vector3.Distance(position, nextCoin.transform.position));
                // Passing the same CoinShot shares BeenHit, while the next coin runs its own delay
                // and hit count.
                nextCoin.HitByShot(shot);
                return;
            }
            V1Explosive core = FindCore(attacker);
            if (core)
            {
                SpawnTracer(ModAssets.CoinRicochetTracer, position, core.Center);
                core.Detonate(attacker, V1Explosive.Hit.Coin);
                FlashOwner(attacker, 0.25f);
                return;
            }
            HurtBox target = FindTarget(attacker, shot);
            Vector3 direction = target ? target.transform.position - position : UnityEngine.Random.onUnitSphere;
            // Recording the body makes the second reflection of a double hit, or a later coin,
            // choose a different enemy.
            if (target && target.healthComponent) shot.BeenHit.Add(target.healthComponent);
            if (shot.Kind == ShotKind.Revolver) FireRicochet(attacker, position, direction, Power * UkDamageCoefficient, shot.Source);
            else
            {
                FireBeam(shot, attacker, position, direction, RicochetRange);
            }
        }
        /// <summary>
        /// The beam to the next coin reaches HitRadius past its centre. The final beam adds base
        /// damage × 2.5 × Power; base damage 20 with Power 3 adds 150.
        /// </summary>
        private void ReflectRailcannon(CoinShot shot, GameObject attacker, Vector3 position)
        {
            CoinController nextCoin = FindNextCoin();
            if (nextCoin)
            {
                nextCoin.Power = Mathf.Max(nextCoin.Power, Power + 1f);
                Vector3 d = nextCoin.transform.position - position;
                V1Electricity.FireBeam(attacker, position, d, d.magnitude + HitRadius, shot.BeamDamage, shot.Crit, false);
                nextCoin.HitByShot(shot);
                return;
            }
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // Without a CharacterBody the base damage falls back to 12.
            float extra = (body ? body.damage : 12f) * UkDamageCoefficient * Power;
            V1Explosive core = FindCore(attacker);
            Vector3 direction;
            if (core) direction = core.Center - position;
            else
            {
                HurtBox target = FindTarget(attacker, shot);
                direction = target ? target.transform.position - position : UnityEngine.Random.onUnitSphere;
                if (target && target.healthComponent) shot.BeenHit.Add(target.healthComponent);
            }
            V1Electricity.FireBeam(attacker, position, direction, RicochetRange, shot.BeamDamage + extra, shot.Crit, false);
        }
        /// <summary>
        /// Same flow as ReflectRailcannon, but fires V1RailgunShot and hands it the CoinShot.
        /// </summary>
        private void ReflectRailgun(CoinShot shot, GameObject attacker, Vector3 position)
        {
            CoinController nextCoin = FindNextCoin();
            if (nextCoin)
            {
                nextCoin.Power = Mathf.Max(nextCoin.Power, Power + 1f);
                Vector3 d = nextCoin.transform.position - position;
                V1RailgunShot.Fire(attacker, position, d, d.magnitude + HitRadius, shot.BeamDamage, shot.Crit, false, shot);
                nextCoin.HitByShot(shot);
                return;
            }
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            float extra = (body ? body.damage : 12f) * UkDamageCoefficient * Power;
            V1Explosive core = FindCore(attacker);
            Vector3 direction;
            if (core) direction = core.Center - position;
            else
            {
                HurtBox target = FindTarget(attacker, shot);
                direction = target ? target.transform.position - position : UnityEngine.Random.onUnitSphere;
                if (target && target.healthComponent) shot.BeenHit.Add(target.healthComponent);
            }
            V1RailgunShot.Fire(attacker, position, direction, RicochetRange, shot.BeamDamage + extra, shot.Crit, false, shot);
        }
        /// <summary>
        /// Always a crit. Revolver reflections pass Power × 2.5, so a Power 2 coin deals 5 × the
        /// attacker's damage.
        /// </summary>
        private static void FireRicochet(GameObject attacker, Vector3 origin, Vector3 direction, float coefficient, DamageSource source)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            new BulletAttack
            {
                owner = attacker,
                weapon = attacker,
                origin = origin,
                aimVector = direction.normalized,
                minSpread = 0f, maxSpread = 0f, bulletCount = 1, damage = (body ? body.damage : 12f) * coefficient,
                damageType = source, isCrit = true, force = 600f, procCoefficient = 1f, radius = 0.3f,
                smartCollision = true, maxDistance = RicochetRange,
                tracerEffectPrefab = ModAssets.CoinRicochetTracer,
                hitEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkBandit2Pistol")
            }.Fire();
        }
        /// <summary>
        /// The extra damage is base × 2.5 × Power × 0.125; base 12 with Power 2 adds 7.5 to
        /// BeamDamage. The beam stops at world geometry.
        /// </summary>
        private void FireBeam(CoinShot shot, GameObject attacker, Vector3 origin, Vector3 direction, float maxDistance)
        {
            CharacterBody body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            float extra = (body ? body.damage : 12f) * UkDamageCoefficient * Power * PiercingPowerBonus;
            BulletAttack beam = new BulletAttack
            {
                owner = attacker, weapon = attacker, origin = origin, aimVector = direction.normalized,
                minSpread = 0f, maxSpread = 0f, bulletCount = 1,
                damage = shot.BeamDamage + extra, damageType = shot.Source, isCrit = true, force = 800f,
                procCoefficient = 1f, radius = 0.4f, smartCollision = true, maxDistance = maxDistance, stopperMask = LayerIndex.world.mask
            };
            beam.tracerEffectPrefab = shot.Kind == ShotKind.Deflected ? ModAssets.CoinRicochetTracer : (ModAssets.PiercerChargedTracer);
            beam.hitEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkBandit2Pistol");
            beam.Fire();
        }
        private static void SpawnTracer(GameObject tracer, Vector3 from, Vector3 to)
        {
            if (!tracer) return;
            // The effect's origin is the end point and start is the coin, which draws the tracer
            // from the coin outward.
            EffectManager.SpawnEffect(tracer, new EffectData { origin = to, start = from }, true);
        }
        private static void FlashOwner(GameObject owner, float hitstop)
        {
            if (!owner) return;
            V1Hitstop parry = owner.GetComponent<V1Hitstop>();
            if (parry) parry.ParryFlash(hitstop);
        }
        /// <summary>
        /// Consumes the coin and, when something is hit, spawns a fresh coin at the enemy or at the
        /// wall, launched upward with higher Power. Shot is set first so no other hit can use this
        /// coin meanwhile.
        /// </summary>
        public void Punch(GameObject puncher, Ray aimRay)
        {
            if (!CanBeHit) return;
            Shot = true; Owner = puncher;
            Vector3 origin = transform.position;
            ModSounds.Play(ModSounds.PunchHit, gameObject);
            ModSounds.Play(ModSounds.CoinRicochet, gameObject);
            HurtBox target = FindTarget(puncher, null);
            Vector3 spawnPosition;
            float power;
            if (target)
            {
                FireRicochet(puncher, origin, target.transform.position - origin, Power * UkDamageCoefficient, DamageSource.Special);
                // Hitting an enemy always adds 1 to Power. Terrain adds 1 only while Power is
                // under 5: 4 becomes 5, and 5 stays 5.
                spawnPosition = target.transform.position; power = Power + 1f;
            }
            else if (Physics.Raycast(aimRay, out RaycastHit hit, 1000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                SpawnTracer(ModAssets.CoinRicochetTracer, origin, hit.point);
                // Backing off 0.52 along the aim keeps the new coin out of the wall surface.
                spawnPosition = hit.point - aimRay.direction * 0.52f;
                power = Power < PunchTerrainPowerCap ? Power + 1f : Power;
            }
            else { SpawnTracer(ModAssets.CoinRicochetTracer, origin, aimRay.GetPoint(200f)); Destroy(gameObject); return; }
            if (ModAssets.CoinPrefab)
            {
                // The new coin starts at age 0, so it cannot be hit for its first 0.1 s.
                CoinController punched = UnityEngine.Object.Instantiate(ModAssets.CoinPrefab, spawnPosition, Quaternion.identity).GetComponent<CoinController>();
                if (punched)
                {
                    punched.Owner = puncher; punched.Power = power;
                    punched.IgnoreOwnerCollision();
                    if (punched._rigidbody) punched._rigidbody.velocity = Vector3.up * PopUpSpeed;
                    punched.Mirror();
                }
            }
            Destroy(gameObject);
        }
        /// <summary>
        /// Works like FindOnRay, but only coins whose owner is on a different team from the shooter
        /// count. If no local coin qualifies, the server falls back to remote coins and orders the
        /// chargeback over the network.
        /// </summary>
        public static bool TryChargeback(Ray ray, float maxDistance, GameObject shooter, float damage)
        {
            if (!AnyCoins || !shooter) return false;
            TeamIndex team = TeamComponent.GetObjectTeam(shooter);
            CoinController best = null; float bestDistance = maxDistance;
            Vector3 direction = ray.direction.normalized;
            foreach (CoinController c in ActiveCoins)
            {
                if (!c || !c.CanBeHit || !c.Owner || TeamComponent.GetObjectTeam(c.Owner) == team) continue;
                Vector3 to = c.transform.position - ray.origin;
                float along = Vector3.Dot(to, direction);
                if (along < 0f || along > bestDistance) continue;
                if ((to - direction * along).sqrMagnitude > HitRadius * HitRadius) continue;
                if (Physics.Linecast(ray.origin, c.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                best = c; bestDistance = along;
            }
            if (!best)
            {
                if (!NetworkServer.active) return false;
                V1RemoteProjectile foreign = V1RemoteProjectile.FindCoinOnRay(ray, maxDistance, team);
                if (!foreign) return false;
                SpawnTracer(ModAssets.CoinRicochetTracer, ray.origin, foreign.transform.position);
                V1Network.OrderChargeback(foreign, shooter, damage);
                return true;
            }
            SpawnTracer(ModAssets.CoinRicochetTracer, ray.origin, best.transform.position);
            // BeamDamage is damage × 5 × Power / 2: damage 10 gives 50 at Power 2 and 75 at Power
            // 3. The coin's owner becomes the attacker and the shooter the preferred target.
            best.HitByShot(new CoinShot { Attacker = best.Owner, Kind = ShotKind.Deflected, BeamDamage = damage * ChargebackMultiplier * best.Power / BasePower, PreferredTarget = shooter });
            FlashOwner(best.Owner, 0.25f);
            // The message only appears on the machine with authority over the coin's owner.
            if (best.Owner && Util.HasEffectiveAuthority(best.Owner)) Chat.AddMessage("<color=#FF4040>+ CHARGEBACK</color>");
            return true;
        }
        /// <summary>
        /// Returns without effect if the coin has already been shot, has landed or is younger than
        /// 0.1 s.
        /// </summary>
        public void Chargeback(GameObject shooter, float damage)
        {
            if (!CanBeHit) return;
            // Same scaling as TryChargeback.
            HitByShot(new CoinShot { Attacker = Owner, Kind = ShotKind.Deflected, BeamDamage = damage * ChargebackMultiplier * Power / BasePower, PreferredTarget = shooter });
            FlashOwner(Owner, 0.25f);
            Chat.AddMessage("<color=#FF4040>+ CHARGEBACK</color>");
        }
    }
}
