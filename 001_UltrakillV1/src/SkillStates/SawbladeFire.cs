/*
 * Fires sawblades from V1Nailgun for as long as the key is held. OnEnter reads once whether the
 * overheat variant is equipped and sets the matching nailgun flag; OnExit clears the same flag. On
 * the authority, FixedUpdate counts a timer down and fires as many saws as are due. In normal mode
 * each saw spends one stored saw. In overheat mode no saws are spent, but heat raises spread and
 * lowers hit count. FireSaw builds each saw's direction, origin and stats and spawns it through
 * V1Sawblade.Spawn.
 */
using EntityStates;
using UltrakillV1.Components;
using RoR2;
using UnityEngine;

namespace UltrakillV1.SkillStates;

// Owns the grinding loop while fire is held; switching away stops it.
public class SawbladeFire : BaseSkillState
{
    /// <summary>
    /// Evaluates to 1.875, passed as the saw's damage in normal mode.
    /// </summary>
    public const float AttractorDamage = 1.5f * 1.25f;

    public const float OverheatDamage = 1.5f;

    /// <summary>
    /// HitAmount for normal saws; overheat saws get 1 to 3 instead.
    /// </summary>
    public const float AttractorHits = 3.9f;

    /// <summary>
    /// The random angle on each axis is spread / 3, so even full spread stays within ±15°.
    /// </summary>
    public const float MaxSpread = 45f;

    private V1Nailgun _nailgun;

    /// <summary>
    /// Fixed at entry, so swapping the variant mid-hold doesn't change which mode or flag this
    /// state uses.
    /// </summary>
    private bool _overheat;

    private float _timer;

    private bool _wasEmpty;

    public override void OnEnter()
    {
        base.OnEnter();
        _nailgun = GetComponent<V1Nailgun>();

        var wm = GetComponent<V1WeaponManager>();
        _overheat = wm && wm.CurrentWeapon == V1WeaponManager.WeaponType.SawbladeOverheat;

        if (_nailgun)
        {
            if (_overheat)
            {
                _nailgun.SawFiring = true;
            }
            else
            {
                _nailgun.Firing = true;
            }
        }

        // Starting at zero makes the first saw fire on the first authority tick.
        _timer = 0f;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        StartAimMode(1f);

        if (!isAuthority || !_nailgun)
        {
            return;
        }

        if (!IsKeyDownAuthority())
        {
            outer.SetNextStateToMain();
            return;
        }

        _timer -= Time.fixedDeltaTime;
        // The loop catches up on several shots in one tick; with an interval of 0.01 s and a 0.02
        // s step, two saws fire per tick.
        while (_timer <= 0f)
        {
            // The 0.1 floor keeps a zero or tiny attack speed from producing a huge or infinite
            // interval.
            var interval = _nailgun.SawInterval(_overheat) / Mathf.Max(0.1f, attackSpeedStat);
            // Out of saws in normal mode, no saw fires. An empty click plays (pitch 0.7 after the
            // first), and the next try waits twice the interval.
            if (!_overheat && _nailgun.Saws < 1f)
            {
                Modules.ModSounds.Play(Modules.ModSounds.WeaponSwap, gameObject, _wasEmpty ? 0.7f : 1f);
                _wasEmpty = true;
                _timer += interval * 2f;
            }
            else
            {
                _wasEmpty = false;
                FireSaw();
                _timer += interval;
            }
        }
    }

    private void FireSaw()
    {
        _nailgun.RecordShot();
        _nailgun.LastSawShot = Time.time;

        Modules.ModSounds.Play(Modules.ModSounds.SawFire, gameObject, Random.Range(0.95f, 1.05f));

        V1ViewmodelController.TryTrigger(gameObject, "Fire");
        V1ViewmodelController.TryUltrakillMuzzleFlash(gameObject, Modules.ModAssets.UkSawMuzzleTemplate, 0.6f, 0.8f, false, 0.08f);

        // Overheat is inaccurate until it cools.
        var spread = 0f;
        var hitAmount = AttractorHits;
        var template = Modules.ModAssets.UkSawTemplate;
        var damage = AttractorDamage;
        if (_overheat)
        {
            var cooled = _nailgun.SawHeatSinks >= 1f;
            // Cooled heat below 0.25 gives no spread; heat 0.75 gives Lerp(0, 45, 0.5) = 22.5°.
            // Uncooled always uses the full 45°.
            spread = cooled ? Mathf.Lerp(0f, MaxSpread, Mathf.Max(0f, _nailgun.SawHeat - 0.25f)) : MaxSpread;
            // Cooled heat 0.5 gives 2 hits; uncooled saws get 1.
            hitAmount = cooled ? Mathf.Lerp(3f, 1f, _nailgun.SawHeat) : 1f;
            template = Modules.ModAssets.UkSawOverheatTemplate ? Modules.ModAssets.UkSawOverheatTemplate : Modules.ModAssets.UkSawTemplate;
            damage = OverheatDamage;
            if (cooled)
            {
                // Each cooled shot raises heat by 0.125, so eight shots take it from 0 to 1.
                _nailgun.SawHeat = Mathf.MoveTowards(_nailgun.SawHeat, 1f, 0.125f);
            }
        }
        else
        {
            // Only normal mode spends a stored saw.
            _nailgun.Saws--;
        }

        var aimRay = GetAimRay();
        var angle = spread / 3f;
        var randomRotation = Quaternion.Euler(UnityEngine.Random.Range(-angle, angle), UnityEngine.Random.Range(-angle, angle), 0f);
        var direction = Util.QuaternionSafeLookRotation(aimRay.direction) * randomRotation * Vector3.forward;
        var origin = aimRay.origin + aimRay.direction * 0.52f;

        // Behind a wall it spawns at the gun instead of through it.
        if (Physics.Raycast(aimRay, 0.52f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        {
            origin = aimRay.origin;
        }

        // The direction is a unit vector, so the saw leaves at speed 104.
        var saw = V1Sawblade.Spawn(gameObject, template, origin, direction * 104f, RollCrit(), damage);
        saw.HitAmount = hitAmount;
        // The fodder damage boost applies only to normal saws.
        saw.FodderDamageBoost = !_overheat;
    }

    public override void OnExit()
    {
        if (_nailgun)
        {
            if (_overheat)
            {
                _nailgun.SawFiring = false;
            }
            else
            {
                _nailgun.Firing = false;
            }
        }

        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
        return InterruptPriority.Skill;
    }
}
