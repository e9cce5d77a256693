/*
 * Ejects a shotgun core as a projectile, entered from ShotgunCoreCharge with the force it built
 * up. The state lasts min(BaseDuration, 1) / attack speed, which is 1 / attack speed because
 * BaseDuration is above 1. On the authority it stamps LastCoreTime, spends one core charge and
 * sets GunReadyTime to the end of the state. It then fires the projectile with a speed derived
 * from Force.
 */
using EntityStates;
using UltrakillV1.Components;
using RoR2;
using RoR2.Projectile;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates;

public class ShotgunBomb : BaseSkillState
{
    public const float DamageCoefficient = 6f;

    public const float BaseDuration     = 2.0566666f;

    /// <summary>
    /// Sets the launch speed as (Force + 10) * 0.52: Force 0 gives 5.2 and Force 60 gives 36.4.
    /// </summary>
    public float Force;

    private float _duration;

    public override void OnEnter()
    {
        base.OnEnter();
        // For example, attack speed 1.25 gives 1 / 1.25 = 0.8 s.
        _duration = Mathf.Min(BaseDuration, 1f) / attackSpeedStat;

        Modules.ModSounds.Play(Modules.ModSounds.CoreEject, gameObject);
        V1ViewmodelController.TryTrigger(gameObject, "Secondary Fire");
        V1ViewmodelController.TryUltrakillMuzzleFlash(gameObject, Modules.ModAssets.UkShotgunMuzzleTemplate, 1f, 1f, true, 0.08f);

        var aimRay = GetAimRay();
        StartAimMode(aimRay);

        // The core is eaten and the gun locks during the eject, not before.
        if (!isAuthority)
        {
            return;
        }

        var weaponManager = GetComponent<V1WeaponManager>();
        if (weaponManager)
        {
            // ShotgunCoreCharge compares this time against MinTimeBetweenCores before it lets
            // another charge start.
            weaponManager.LastCoreTime = Time.time;
            // Clamped so the charge count never drops below zero.
            weaponManager.CoreCharges  = Mathf.Max(0f, weaponManager.CoreCharges - 1f);
            weaponManager.GunReadyTime = Time.time + _duration;
        }

        // Offset past the shotgun's own hitbox so the core never detonates on its wielder.
        // Direction normalized: the launch speed below assumes a unit vector.
        var projectileDirection = aimRay.direction.normalized;

        // CommandoGrenadeProjectile is used when the mod's own core prefab isn't loaded.
        ProjectileManager.instance.FireProjectile(new FireProjectileInfo
        {
            projectilePrefab  = ModAssets.CoreEjectProjectile ? ModAssets.CoreEjectProjectile : LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"),
            position          = aimRay.origin + projectileDirection * 0.26f,
            rotation          = Util.QuaternionSafeLookRotation(projectileDirection),
            owner             = gameObject,
            damage            = damageStat * DamageCoefficient,
            force             = 2000f,
            crit              = RollCrit(),
            damageTypeOverride = (DamageTypeCombo)DamageSource.Secondary,
            speedOverride     = (Force + 10f) * 0.52f
        });
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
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
