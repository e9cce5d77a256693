/*
 * Fires the shotgun as either the pump or the core variant, picked by the equipped weapon. It sets
 * a duration from attack speed, locks the gun on the authority and records LastShotgunShot. On the
 * authority the pump variant consumes its stored pumps. Three or more pumps turn the shot into an
 * Overpump explosion; fewer choose pellet count and spread from the tables. Any shot that isn't an
 * overpump adds a short, thick point-blank bullet. FixedUpdate plays the pump sounds for the pump
 * variant on the animation's timeline.
 */
using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using RoR2;
using UnityEngine;

namespace UltrakillV1.SkillStates;

using static V1Explosions;

public class ShotgunFire : BaseSkillState
{
    /// <summary>
    /// 0.6 per pellet, so the 12 core pellets total 7.2× damageStat.
    /// </summary>
    public const float PelletDamageCoefficient = 3f / 5f;

    /// <summary>
    /// The point-blank bullet deals as much as four pellets, 2.4× damageStat.
    /// </summary>
    public const float PointBlankPellets = 4f;

    public const float PointBlankRange = 2.08f;

    public const float BaseSpread = 10f;

    public const float CoreFireDuration = 1.2120908f;

    public const float PumpFireDuration = 0.9031818f;

    public const float OverpumpDistance = 0.52f;

    public const float OverpumpRadiusMultiplier = 1.5f;

    public const float OverpumpDamageCoefficient = 6f;

    public const int CorePellets = 12;

    public const float PelletProcCoefficient = 0.5f;

    public const float AutoPump1Time = 0.40190908f;

    public const float AutoPump2Time = 0.67736363f;

    private float _duration;

    private bool _pumpVariant;

    private bool _pump1Played;

    private bool _pump2Played;
    
    /// <summary>
    /// Indexed by pumps loaded, 0 to 2: 10, 16 or 24 pellets, at spreads of about 6.67°, 10° and
    /// 20°.
    /// </summary>
    private static readonly int[] PumpPellets = { 10, 16, 24 };

    private static readonly float[] PumpSpread = { BaseSpread * 2f / 3f, BaseSpread, BaseSpread * 2f };

    /// <summary>
    /// 0.5 extra damage and 0.25 extra radius per overcharge level.
    /// </summary>
    public const float OverchargeDamagePerLevel = 0.25f * 2;

    public const float OverchargeRadiusPerLevel = 0.25f;

    public override void OnEnter()
    {
        base.OnEnter();

        var weaponManager = GetComponent<V1WeaponManager>();
        var pump = weaponManager && weaponManager.CurrentWeapon == V1WeaponManager.WeaponType.ShotgunPump;

        _duration = (pump ? PumpFireDuration : CoreFireDuration) / attackSpeedStat;
        _pumpVariant = pump;
        
        if (isAuthority && weaponManager)
        {
            weaponManager.LockGun(_duration);
        }

        if (weaponManager)
        {
            weaponManager.LastShotgunShot = Time.time;
        }

        ModSounds.Play(ModSounds.ShotgunFire, gameObject);

        V1ViewmodelController.TryTrigger(gameObject, pump ? "PumpFire" : "Fire");
        V1ViewmodelController.TryUltrakillMuzzleFlash(gameObject, Modules.ModAssets.UkShotgunMuzzleTemplate, 1f, 1f, true, 0.08f);

        StartAimMode();

        if (!isAuthority)
        {
            return;
        }

        var aimRay = GetAimRay();

        // The core variant always counts as zero pumps.
        var loaded = pump ? weaponManager.ShotgunPumps : 0;

        if (pump)
        {
            // Pumps are reset before the branch, so an overpump consumes them too.
            weaponManager.ShotgunPumps = 0;
        }

        // Four loaded pumps give overcharge 1.
        if (pump && loaded >= 3)
        {
            Overpump(aimRay, loaded - 3);
            return;
        }

        // Here loaded is below 3, so it indexes the three-entry tables.
        var pellets = pump ? PumpPellets[loaded] : CorePellets;
        var spread = pump ? PumpSpread[loaded] : BaseSpread;

        FirePellets(aimRay, pellets, spread, 1f);
        FirePointBlank(aimRay);
    }

    private void FirePellets(Ray aimRay, int pellets, float spread, float damageMultiplier)
    {
        var aimRotation = Util.QuaternionSafeLookRotation(aimRay.direction);
        var damage              = damageStat * PelletDamageCoefficient * damageMultiplier;
        // One crit roll is shared by every pellet of the shot.
        var crit                = RollCrit();

        for (var i = 0; i < pellets; i++)
        {
            // Cubical distribution
            var randomRotation = Quaternion.Euler(
                Random.Range(-spread, spread),
                Random.Range(-spread, spread),
                Random.Range(-spread, spread));

            V1ShotgunPellet.Spawn(gameObject, aimRay.origin, aimRotation * randomRotation * Vector3.forward, damage, PelletProcCoefficient, crit);
        }
    }

    private void FirePointBlank(Ray aimRay)
    {
        // A 0.6-radius bullet reaching 2.08 units that stops on world geometry and carries the
        // shotgun blood damage type.
        ModDamageTypes.WithDamageType(new BulletAttack
        {
            owner          = gameObject,
            weapon         = gameObject,
            origin         = aimRay.origin,
            aimVector      = aimRay.direction,
            bulletCount    = 1,
            radius         = 0.6f,
            damage         = damageStat * PelletDamageCoefficient * PointBlankPellets,
            damageType     = DamageSource.Primary,
            force          = 1500f,
            isCrit         = RollCrit(),
            procCoefficient = 1f,
            maxDistance    = PointBlankRange,
            stopperMask    = LayerIndex.world.mask,
            smartCollision = true
        }, ModDamageTypes.ShotgunBloodDamageType).Fire();
    }

    private void Overpump(Ray aimRay, int overcharge)
    {
        var effectiveRange = OverpumpDistance;

        // Against a wall the explosion sits 0.1 units in front of it, clamped at the aim origin.
        if (Physics.Raycast(aimRay, out var hit, OverpumpDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        {
            effectiveRange = Mathf.Max(0f, hit.distance - 0.1f);
        }

        // Overcharge 1 gives radius 10.5 × 1.25 = 13.125 and damage 6 × 1.5 = 9× damageStat; any
        // overcharge above zero also sets the next argument to true.
        V1Explosions.RequestExplosion(gameObject, aimRay.origin + aimRay.direction * effectiveRange, 10.5f * (1f + overcharge * OverchargeRadiusPerLevel), damageStat * OverpumpDamageCoefficient * (1f + overcharge * OverchargeDamagePerLevel), RollCrit(), overcharge > 0, 0.5f, DamageSource.Primary, V1Explosions.Flags.None);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (_pumpVariant)
        {
            // attackSpeedStat stretches this ability's own animation; wall-clock times would start the sounds off-beat.
            var t = fixedAge * attackSpeedStat;
            if (!_pump1Played && t >= AutoPump1Time)
            {
                _pump1Played = true;
                // Passing zero pumps keeps the charge sound at its base pitch.
                ShotgunPump.PlayPump1(gameObject, 0);
            }

            if (!_pump2Played && t >= AutoPump2Time)
            {
                _pump2Played = true;
                ModSounds.Play(ModSounds.ShotgunPump, gameObject, Random.Range(0.95f, 1.05f));
            }
        }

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
