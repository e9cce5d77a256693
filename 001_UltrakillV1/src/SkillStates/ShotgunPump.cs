/*
 * Adds one pump on the authority, up to the weapon manager's MaxPumps, and beeps once the count
 * reaches 3. The beep's pitch rises by 0.15 per Overcharge level. The gun is locked for the
 * state's duration. Two pump sounds play at fixed points of the animation, measured by fixedAge ×
 * attack speed so they stay in step when the animation speeds up. PlayPump1 is shared with
 * ShotgunFire.
 */
using EntityStates;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.SkillStates;

using static UltrakillV1.Modules.ModSounds;

public class ShotgunPump : BaseSkillState
{
    public const int MaxPumps = 3;

    public const float BaseDuration = 0.38818184f;

    public const float Pump1SoundTime = 0.061030302f;

    public const float Pump2SoundTime = 0.30503032f;

    private float _duration;

    private bool _pump1Played;

    private bool _pump2Played;

    private int _pumps;

    public override void OnEnter()
    {
        base.OnEnter();
        // 0.388 s at attack speed 1; 0.194 s at attack speed 2.
        _duration = BaseDuration / attackSpeedStat;

        var weaponManager = GetComponent<V1WeaponManager>();
        if (isAuthority && weaponManager)
        {
            weaponManager.LockGun(_duration);
        }

        if (isAuthority && weaponManager && weaponManager.ShotgunPumps < weaponManager.MaxPumps)
        {
            weaponManager.ShotgunPumps++;

            if (weaponManager.ShotgunPumps >= 3)
            {
                Play(OverpumpBeep, gameObject, 1f + weaponManager.Overcharge * 0.15f);
            }
        }

        // Read outside the authority check so every client passes a count to PlayPump1; without a
        // manager it falls back to 1.
        _pumps = weaponManager ? weaponManager.ShotgunPumps : 1;

        V1ViewmodelController.TryTrigger(gameObject, "Pump");
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // The sound times are points on the animation's timeline, so they are compared against the
        // attack-speed-scaled age.
        var t = fixedAge * attackSpeedStat;

        if (!_pump1Played && t >= Pump1SoundTime)
        {
            _pump1Played = true;
            PlayPump1(gameObject, _pumps);
        }

        if (!_pump2Played && t >= Pump2SoundTime)
        {
            _pump2Played = true;
            Play(Modules.ModSounds.ShotgunPump, gameObject, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        if (fixedAge >= _duration && isAuthority)
        {
            outer.SetNextStateToMain();
        }
    }

    // Shared with the shotgun's firing state, whose auto-pump rides the same animation.
    public static void PlayPump1(GameObject source, int pumps)
    {
        Play(ShotgunPump1, source, UnityEngine.Random.Range(0.95f, 1.05f));
        // The charge sound's pitch rises with the pump count passed in.
        Play(ShotgunPumpCharge, source, 1f + pumps / 5f);
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
        return InterruptPriority.Skill;
    }
}
