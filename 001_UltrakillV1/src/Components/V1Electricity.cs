/*
 * Fires an electric beam and spreads its charge as chained zaps. FireBeam stops the ray at the
 * first wall, and sooner at a coin if one lies on it. It shoots every magnet along the ray,
 * detonates every explosive core along it, fires one bullet and electrifies each enemy the bullet
 * hit that carries nails or a magnet. Electrify marks the enemy in BeingZapped and starts
 * Aftershock, which half a second later clears the mark and zaps nearby grounded enemies and
 * magnets from the enemy's centre. MagnetZap zaps again from a magnet's centre, and the same
 * alreadyHit set travels along each chain. LastZapped is shared by every call and lowers the
 * damage of repeat zaps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    public static class V1Electricity
    {
        public static readonly Color ElectricColor = new Color(0.25f, 0.906f, 1f);

        public const float UkBeamDamage = 8f;
        public const float BeamRadius = 0.624f;
        public const float BeamRange = 520f;
        public const float BeamForce = 5000f;
        public const float CoinPowerBonus = 1f;

        public const float AftershockDelay = 0.5f;

        public const float ZapRange = 15.6f;
        public const float ZapHeight = 31.2f;
        public const float UkZapDamage = 2f;
        public const float UkRepeatZapDamage = 0.5f;
        public const float RepeatZapWindow = 5f;
        public const float MagnetZapDelay = 0.25f;
        public const float MagnetZapCooldown = 1f;

        /// <summary>
        /// Time.time of each target's last zap. Zap reads it to choose the repeat damage and
        /// rewrites it on every zap.
        /// </summary>
        private static readonly Dictionary<HealthComponent, float> LastZapped = new Dictionary<HealthComponent, float>();
        /// <summary>
        /// Holds targets from Electrify until their Aftershock resumes. Electrify ignores them, so
        /// a second beam inside that half second cannot start a second aftershock.
        /// </summary>
        private static readonly HashSet<HealthComponent> BeingZapped = new HashSet<HealthComponent>();

        public static void FireBeam(GameObject attacker, Vector3 origin, Vector3 direction, float maxDistance, float damage, bool crit, bool fromGun)
        {
            if (!attacker)
                return;
            Ray ray = new Ray(origin, direction.normalized);
            // Coins, magnets and cores behind the first wall are never reached, because every
            // later search uses this clipped length.
            float reach = WallDistance(ray, maxDistance);
            float coinDistance;
            CoinController coin = CoinController.FindOnRay(ray, reach, out coinDistance);
            // The coin stops the beam. With a wall at 40 and a coin at 12, the magnets, cores and
            // bullet all stop at 12.
            float beamEnd = coin ? coinDistance : reach;
            foreach ((V1Magnet magnet, float _) in V1Magnet.FindOnRay(ray, beamEnd))
                magnet.Shoot();

            DetonateCores(attacker, ray, beamEnd);

            // Filled by the hit callback and read only after Fire returns. The set keeps one entry
            // per health component, so an enemy hit on several hurtboxes is electrified once.
            var hitTargets = new HashSet<HealthComponent>();
            new BulletAttack
            {
                owner = attacker,
                weapon = attacker,
                origin = origin,
                aimVector = ray.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damage,
                damageType = DamageSource.Primary,
                isCrit = crit,
                force = BeamForce,
                procCoefficient = 1f,
                radius = BeamRadius,
                maxDistance = beamEnd,
                smartCollision = true,
                stopperMask = LayerIndex.world.mask,
                muzzleName = fromGun ? "MuzzleRight" : null,
                tracerEffectPrefab = fromGun ? ModAssets.RailcannonTracer : ModAssets.RailcannonRicochetTracer,
                hitEffectPrefab = ModAssets.RailcannonHitEffect,
                hitCallback = delegate (BulletAttack bullet, ref BulletAttack.BulletHit info)
                {
                    if (info.hitHurtBox && info.hitHurtBox.healthComponent)
                        hitTargets.Add(info.hitHurtBox.healthComponent);
                    // The default callback still deals the damage and decides whether the bullet
                    // goes on.
                    return BulletAttack.defaultHitCallback(bullet, ref info);
                },
            }.Fire();

            foreach (HealthComponent target in hitTargets)
                Electrify(attacker, target);

            // The coin receives the beam's damage and crit as a Railcannon shot.
            if (coin)
            {
                coin.HitByShot(new CoinController.CoinShot
                {
                    Attacker = attacker,
                    Kind = CoinController.ShotKind.Railcannon,
                    Source = DamageSource.Primary,
                    BeamDamage = damage,
                    Crit = crit,
                });
            }
        }

        private static float WallDistance(Ray ray, float maxDistance)
        {
            // Triggers are ignored. With no wall hit, the full maxDistance is kept.
            return Physics.Raycast(ray, out RaycastHit hit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.distance
                : maxDistance;
        }

        /// <summary>
        /// AllOnRay makes no line-of-sight check, so every core on the clipped ray blows up.
        /// However many go off, the attacker gets a single parry flash, and only if it has a
        /// V1Hitstop.
        /// </summary>
        private static void DetonateCores(GameObject attacker, Ray ray, float maxDistance)
        {
            bool any = false;
            foreach (V1Explosive core in V1Explosive.AllOnRay(ray, maxDistance))
            {
                core.Detonate(attacker, V1Explosive.Hit.Railcannon);
                any = true;
            }

            if (!any)
                return;
            V1Hitstop hitstop = attacker.GetComponent<V1Hitstop>();
            if (hitstop)
                hitstop.ParryFlash(V1Hitstop.ParryDuration);
        }

        public static void Electrify(GameObject attacker, HealthComponent target)
        {
            if (!attacker || !target || !target.alive || BeingZapped.Contains(target))
                return;

            // TryGetValue leaves stuck at 0 for a target without an entry. A target conducts only
            // with at least one nail or one live magnet on it.
            V1Nail.NailsIn.TryGetValue(target, out int stuck);
            List<V1Magnet> onEnemy = V1Magnet.Active.Where((V1Magnet m) => m && m.OnEnemy == target).ToList();
            if (stuck <= 0 && onEnemy.Count == 0)
                return;

            // Only an attacker with a weapon manager conducts. Without one, nothing happens.
            MonoBehaviour weaponManager = attacker.GetComponent<V1WeaponManager>();
            if (!weaponManager)
                return;

            // Set before the coroutine starts and cleared when it resumes, so the target cannot be
            // electrified again in between.
            BeingZapped.Add(target);
            V1Nail.ZapNailsIn(target);
            foreach (V1Magnet magnet in onEnemy)
                magnet.DamageMagnet(1f);
            ModSounds.Play(ModSounds.NailZap, attacker, 1f, 1f);
            // The plug-in hosts the aftershock: it lives past this frame and past the attacker's
            // body, so the mark above is always cleared.
            UltrakillV1Plugin.Instance.StartCoroutine(Aftershock(attacker, target));
        }

        private static IEnumerator Aftershock(GameObject attacker, HealthComponent target)
        {
            Vector3 epicentre = target ? Center(target) : Vector3.zero;
            yield return new WaitForSeconds(AftershockDelay);

            // Removed before the null checks, so the mark is cleared even if the target or the
            // attacker died during the wait.
            BeingZapped.Remove(target);
            if (!target || !attacker)
                yield break;
            // Taken again after the delay, so the aftershock centres on where the target stands
            // now.
            epicentre = Center(target);
            V1Nail.DestroyNailsIn(target);
            ModSounds.Play(ModSounds.ElectricityBig, attacker, 1f, 1f);
            if (ModAssets.ZapImpactEffect)
                EffectManager.SpawnEffect(ModAssets.ZapImpactEffect, new EffectData
                {
                    origin = epicentre,
                    scale = 2f,
                }, true);

            // Damage 0 lets Zap use its own base values. Seeding alreadyHit with the target keeps
            // the aftershock off the enemy that set it off.
            Zap(attacker, epicentre, 0f, new HashSet<Object> { target });
        }

        /// <summary>
        /// Strikes every living body that is on another team (not None), not flying, not already
        /// hit, in range and in line of sight. It then strikes every magnet within ZapRange that is
        /// clear of walls and not already part of the chain. The body list is copied first, so the
        /// loop walks a snapshot while damage is dealt.
        /// </summary>
        public static void Zap(GameObject attacker, Vector3 position, float damage, HashSet<Object> alreadyHit)
        {
            if (!attacker)
                return;
            TeamIndex attackerTeam = TeamComponent.GetObjectTeam(attacker);
            bool zapped = false;

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToList())
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent || body.teamComponent.teamIndex == attackerTeam || body.teamComponent.teamIndex == TeamIndex.None || alreadyHit.Contains(body.healthComponent) || body.isFlying || !InZapRange(position, body.corePosition) || Blocked(position, body.corePosition, body.gameObject))
                    continue;
                float recency;
                // Base points are 0.5 if this body was zapped less than 5 s ago, and 2 otherwise;
                // a larger damage argument overrides them. With damage 0 and a zap 2 s ago this
                // gives 0.5. With a last zap 6 s ago it gives 2.
                float points = Mathf.Max(LastZapped.TryGetValue(body.healthComponent, out recency) && Time.time - recency < RepeatZapWindow ? UkRepeatZapDamage : UkZapDamage, damage);
                // The time is refreshed on every zap, so steady zapping keeps a body at the repeat
                // value.
                LastZapped[body.healthComponent] = Time.time;
                ZapEnemy(attacker, position, body.healthComponent, points);
                zapped = true;
            }

            foreach (V1Magnet magnet in V1Magnet.Active.ToList())
            {
                // A magnet is skipped if it, or the enemy it is stuck to, is already in this
                // chain.
                if (!magnet || alreadyHit.Contains(magnet) || magnet.OnEnemy && alreadyHit.Contains(magnet.OnEnemy))
                    continue;
                Vector3 centre = magnet.Center;
                // Magnets use a plain sphere check, without the height allowance that InZapRange
                // gives bodies.
                if ((centre - position).sqrMagnitude > ZapRange * ZapRange || Blocked(position, centre, null))
                    continue;
                // MagnetZapCooldown / 2 gives a floor of 0.5 on the damage handed to the magnet.
                magnet.Zap(attacker, alreadyHit, Mathf.Max(MagnetZapCooldown / 2f, damage));
                SpawnArc(position, centre);
                zapped = true;
            }

            // One sound per call, however many things were struck.
            if (zapped)
                ModSounds.Play(ModSounds.ElectricZap, attacker, 1f, 1f);
        }

        /// <summary>
        /// A target is in range inside a 15.6 sphere, or when it is below the source by less than
        /// 31.2 and within 15.6 horizontally. For example, a source 20 above a target that is 5
        /// away sideways is about 20.6 away in 3D, yet still in range. Targets above the source get
        /// only the sphere.
        /// </summary>
        private static bool InZapRange(Vector3 from, Vector3 to)
        {
            if ((to - from).sqrMagnitude < ZapRange * ZapRange)
                return true;
            Vector3 flat = new Vector3(to.x, from.y, to.z);
            if (from.y > to.y && from.y - to.y < ZapHeight)
                return (flat - from).sqrMagnitude < ZapRange * ZapRange;
            return false;
        }

        private static bool Blocked(Vector3 from, Vector3 to, GameObject ignore)
        {
            // A world hit on the ignored object's own colliders does not block. With ignore null,
            // any world hit blocks.
            return Physics.Linecast(from, to, out RaycastHit hit, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && (!ignore || !hit.collider.transform.IsChildOf(ignore.transform));
        }

        private static Vector3 Center(HealthComponent health)
        {
            // Falls back to the transform position when the health component has no body.
            return health.body ? health.body.corePosition : health.transform.position;
        }

        /// <summary>
        /// Fires one invisible bullet at the target. The filter passes only that target's
        /// hurtboxes, and stopperMask 0 lets no geometry stop it. Damage is body.damage × points ×
        /// 2.5, with 12 used when the attacker has no CharacterBody. For example, damage 12 and 2
        /// points give 60.
        /// </summary>
        private static void ZapEnemy(GameObject attacker, Vector3 from, HealthComponent target, float points)
        {
            Vector3 to = Center(target);
            Vector3 delta = to - from;
            float distance = delta.magnitude;
            CharacterBody body = attacker.GetComponent<CharacterBody>();

            new BulletAttack
            {
                owner = attacker,
                weapon = attacker,
                origin = from,
                aimVector = distance > 0.01f ? delta / distance : Vector3.up,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = (body ? body.damage : 12f) * points * 2.5f,
                damageType = DamageSource.Primary,
                isCrit = false,
                force = 0f,
                procCoefficient = 0.5f,
                radius = 1f,
                maxDistance = distance + 2f,
                smartCollision = false,
                stopperMask = (LayerMask)0,
                filterCallback = delegate (BulletAttack bullet, ref BulletAttack.BulletHit info)
                {
                    return info.hitHurtBox && info.hitHurtBox.healthComponent == target;
                },
            }.Fire();

            SpawnArc(from, to);
            if (ModAssets.ZapImpactEffect)
                EffectManager.SpawnEffect(ModAssets.ZapImpactEffect, new EffectData { origin = to, scale = 1f }, true);
        }

        private static void SpawnArc(Vector3 from, Vector3 to)
        {
            if (ModAssets.ElectricArcTracer)
                EffectManager.SpawnEffect(ModAssets.ElectricArcTracer, new EffectData { origin = to, start = from }, true);
        }

        /// <summary>
        /// The magnet is added to alreadyHit before the wait, so other zaps in the same chain skip
        /// it during the delay. If the magnet still exists afterwards, it zaps with half the damage
        /// and then takes one point of damage itself.
        /// </summary>
        public static IEnumerator MagnetZap(V1Magnet magnet, GameObject attacker, HashSet<Object> alreadyHit, float damage)
        {
            alreadyHit.Add(magnet);
            yield return new WaitForSeconds(MagnetZapDelay);
            if (!magnet)
                yield break;
            Zap(attacker, magnet.Center, damage / 2f, alreadyHit);
            magnet.DamageMagnet(1f);
        }
    }
}
