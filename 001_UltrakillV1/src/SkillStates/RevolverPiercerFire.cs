/*
 * A revolver shot, plain or charged, run as a skill state. OnEnter sets the duration from attack
 * speed and, on the authority, locks the gun and spends one beam charge for a charged shot. It
 * then plays the sound and viewmodel effects and fires once through FireRevolver. FireRevolver
 * finds where the ray first stops, looks for magnets, explosives and coins in front of that point,
 * and hits one of them or fires an ordinary bullet. FixedUpdate returns to the main state once the
 * duration has passed.
 */
using System;
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.SkillStates;

public class RevolverPiercerFire : BaseSkillState
{
    /// <summary>
    /// Seconds before attack speed is applied; at attack speed 2 the shot lasts 0.25 s.
    /// </summary>
    public static float BaseDuration = 0.5f;

    /// <summary>
    /// Multipliers on damageStat; a charged shot deals three times an uncharged one (7.5 against
    /// 2.5).
    /// </summary>
    public static float DamageCoefficient = 2.5f;

    public static float ChargedDamageCoefficient = 7.5f;

    /// <summary>
    /// Chosen by whoever creates the state; it picks damage, sound, tracer, damage source and what
    /// can stop the bullet.
    /// </summary>
    public bool IsCharged;

    private float _duration;

    private DamageSource Source => IsCharged ? DamageSource.Secondary : DamageSource.Primary;

    public override void OnEnter()
    {
        base.OnEnter();
        // This value also sets how long the weapon manager keeps the gun locked.
        _duration = BaseDuration / attackSpeedStat;

        var wm = GetComponent<V1WeaponManager>();
        if (isAuthority && wm)
        {
            wm.LockGun(_duration);

            if (IsCharged)
            {
                // Clamped at zero, so firing with 0.6 charge leaves 0 rather than -0.4.
                wm.PiercerBeamCharge = Mathf.Max(0, wm.PiercerBeamCharge - 1f);
            }
        }

        Modules.ModSounds.Play(IsCharged ? Modules.ModSounds.PiercerChargedFire : Modules.ModSounds.PiercerFire, gameObject);

        if (IsCharged)
        {
            var viewmodel = GetComponent<V1ViewmodelController>();
            if (viewmodel)
            {
                viewmodel.ClearCharge();
            }
        }

        V1ViewmodelController.TryTrigger(gameObject, IsCharged ? "FireCharged" : "Fire");
        // The muzzle flash is drawn here only when the beam assets are absent.
        if (!Modules.ModAssets.HasUltrakillBeams)
        {
            V1ViewmodelController.TryMuzzleFlash(gameObject, IsCharged ? Modules.ModAssets.PiercerChargedColor : Modules.ModAssets.PiercerColor, IsCharged ? 0.35f : 0.18f);
        }

        FireRevolver(GetAimRay());
    }

    private void FireRevolver(Ray aimRay)
    {
        StartAimMode(aimRay, 2f);

        if (isAuthority)
        {
            // A charged shot passes true, so only world geometry can stop it and enemies in the
            // way don't hide targets behind them.
            var stop = FirstStopDistance(aimRay, IsCharged);
            var explosive = V1Explosive.FindOnRay(aimRay, stop);
            var coin = CoinController.FindOnRay(aimRay, stop, out var coinDistance);
            // float.MaxValue stands in for "no explosive", so any real coin or magnet distance
            // compares as nearer.
            var explDistance = explosive ? Vector3.Distance(aimRay.origin, explosive.Center) : float.MaxValue;
            var tracer = IsCharged ? Modules.ModAssets.PiercerChargedTracer : Modules.ModAssets.PiercerTracer;
            var damage = damageStat * (IsCharged ? ChargedDamageCoefficient : DamageCoefficient);
            var isCrit = RollCrit();

            var magnets = V1Magnet.FindOnRay(aimRay, stop);
            // Only the first entry's distance is used. With no magnets it is float.MaxValue, and
            // the uncharged branch below can't be taken.
            var magnetDistance = magnets.Count > 0 ? magnets[0].Item2 : float.MaxValue;

            // A charged shot sets off every magnet before the stop point and then goes on to the
            // explosive, coin or bullet below. An uncharged shot is used up by the first magnet
            // only when that magnet is nearer than both the coin and the explosive.
            if (IsCharged)
            {
                foreach (var (magnet, _) in magnets)
                {
                    magnet.Shoot();
                }
            }
            else if (magnetDistance < Mathf.Min(coinDistance, explDistance))
            {
                var (magnet, _) = magnets[0];

                if (tracer)
                {
                    EffectManager.SpawnEffect(tracer, new EffectData
                    {
                        origin = magnet.Center,
                        start  = aimRay.origin
                    }, transmit: true);
                }

                magnet.Shoot();
                return;
            }

            // The explosive wins only against a farther coin, so a tie goes to the coin; with no
            // coin it always wins.
            if (explosive && (!coin || explDistance < coinDistance))
            {
                // A charged shot first damages everything on the segment up to the explosive and
                // then detonates it. An uncharged shot only draws a tracer to it.
                if (IsCharged)
                {
                    FirePiercingSegment(aimRay, explDistance, damage, isCrit);
                }
                else if (tracer)
                {
                    EffectManager.SpawnEffect(tracer, new EffectData
                    {
                        origin = explosive.Center,
                        start  = aimRay.origin
                    }, transmit: true);
                }

                explosive.Detonate(gameObject, V1Explosive.Hit.Revolver);

                var hitstop = GetComponent<V1Hitstop>();
                if (hitstop)
                {
                    // The flash lasts 0.25 s and only plays if the body has a V1Hitstop.
                    hitstop.ParryFlash(0.25f);
                }
            }
            else if (coin)
            {
                if (IsCharged)
                {
                    // The piercing segment ends at the coin, so bodies beyond the coin aren't hit
                    // by this bullet; the coin handles the shot from there.
                    FirePiercingSegment(aimRay, coinDistance, damage, isCrit);
                }
                else if (tracer)
                {
                    EffectManager.SpawnEffect(tracer, new EffectData
                    {
                        origin = coin.transform.position,
                        start  = aimRay.origin
                    }, transmit: true);
                }

                // The coin gets the computed damage as BeamDamage, and the shot kind tells it
                // whether this was a piercing shot.
                coin.HitByShot(new CoinController.CoinShot
                {
                    Attacker   = gameObject,
                    Kind       = IsCharged ? CoinController.ShotKind.Piercing : CoinController.ShotKind.Revolver,
                    Source     = Source,
                    BeamDamage = damage
                });
            }
            else
            {
                // With nothing to redirect the shot, an ordinary hitscan bullet reaches up to 500
                // units. When charged it stops only on world geometry, so it passes through
                // enemies.
                new BulletAttack
                {
                    owner          = gameObject,
                    weapon         = gameObject,
                    origin         = aimRay.origin,
                    aimVector      = aimRay.direction,
                    minSpread      = 0f,
                    maxSpread      = 0f,
                    damage         = damage,
                    damageType     = Source,
                    force          = 800f,
                    tracerEffectPrefab = IsCharged ? Modules.ModAssets.PiercerChargedTracer : Modules.ModAssets.PiercerTracer,
                    hitEffectPrefab    = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkBandit2Pistol"),
                    isCrit             = isCrit,
                    procCoefficient    = 1f,
                    maxDistance        = 500f,
                    smartCollision     = true,
                    stopperMask        = IsCharged ? LayerIndex.world.mask : BulletAttack.defaultStopperMask,
                    muzzleName         = "MuzzleRight"
                }.Fire();
            }
        }
    }

    /// <summary>
    /// Returns how far along the ray the shot is first blocked, capped at 500. The query also
    /// returns trigger colliders, but world triggers are skipped. When the shot isn't piercing, a
    /// hurtbox of another body on a different team also counts as a stop; the shooter's own
    /// hurtboxes and allies don't.
    /// </summary>
    private float FirstStopDistance(Ray aimRay, bool piercing)
    {
        var mask   = (int) LayerIndex.world.mask | (piercing ? 0 : (int) LayerIndex.entityPrecise.mask);
        var hits   = Physics.RaycastAll(aimRay, 500f, mask, QueryTriggerInteraction.Collide);
        // Hits are sorted so the loop meets the nearest one first.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        // With no team component the shooter is treated as a player.
        var attackerTeam = teamComponent ? teamComponent.teamIndex : TeamIndex.Player;
        foreach (var hit in hits)
        {
            // Tests whether the hit object's layer bit is in the world mask.
            if ((LayerIndex.world.mask & (1 << hit.collider.gameObject.layer)) != 0)
            {
                if (!hit.collider.isTrigger)
                {
                    return hit.distance;
                }
            }
            else
            {
                var hurtBox = hit.collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject != gameObject && hurtBox.teamIndex != attackerTeam)
                {
                    return hit.distance;
                }
            }
        }

        return 500f;
    }

    /// <summary>
    /// Same bullet as the charged fallback, but maxDistance cuts it off at the given target. Its
    /// stopper mask is world-only, so it damages every enemy up to that point.
    /// </summary>
    private void FirePiercingSegment(Ray aimRay, float distance, float damage, bool crit)
    {
        new BulletAttack
        {
            owner          = gameObject,
            weapon         = gameObject,
            origin         = aimRay.origin,
            aimVector      = aimRay.direction,
            minSpread      = 0f,
            maxSpread      = 0f,
            damage         = damage,
            damageType     = Source,
            force          = 800f,
            tracerEffectPrefab = Modules.ModAssets.PiercerChargedTracer,
            hitEffectPrefab    = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkBandit2Pistol"),
            isCrit             = crit,
            procCoefficient    = 1f,
            maxDistance        = distance,
            smartCollision     = true,
            stopperMask        = LayerIndex.world.mask,
            muzzleName         = "MuzzleRight"
        }.Fire();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        
        // Only the authority ends the state; other clients follow the networked state change.
        if (fixedAge >= _duration && isAuthority)
        {
            outer.SetNextStateToMain();
            return;
        }
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
        return InterruptPriority.Skill;
    }
}
