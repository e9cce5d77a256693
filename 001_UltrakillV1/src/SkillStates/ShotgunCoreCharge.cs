/*
 * Charges a shotgun core while the key is held. On the authority it refuses to start if less than
 * 0.5 s has passed since the last core or no core charge is left. Otherwise _force climbs toward
 * 60 at 60 per second times attack speed. The 0–1 fraction is published to CoreCharge and drives
 * the loop's pitch. On release it moves to ShotgunBomb carrying that force. OnExit stops the loop
 * and resets CoreCharge.
 */
using EntityStates;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.SkillStates;

using static UltrakillV1.Modules.ModSounds;

public class ShotgunCoreCharge : BaseSkillState
{
    public const float MaxForce = 60f;

    public const float ForcePerSecond = 60f;

    public const float MinTimeBetweenCores = 0.5f;

    private const float MinLoopPitch = 0.05f;

    private float _force;

    private V1WeaponManager _weapons;

    public override void OnEnter()
    {
        base.OnEnter();
        _weapons = GetComponent<V1WeaponManager>();

        if (isAuthority && _weapons)
        {
            if (Time.time - _weapons.LastCoreTime < MinTimeBetweenCores || _weapons.CoreCharges < 1f)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        StartLoop(CoreChargeLoop, gameObject);
        SetLoop(CoreChargeLoop, gameObject, 1f, MinLoopPitch);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        StartAimMode();

        // At attack speed 1 a half-second hold reaches 30, which ShotgunBomb turns into a speed of
        // (30 + 10) * 0.52 = 20.8.
        _force = Mathf.MoveTowards(_force, MaxForce, ForcePerSecond * Time.fixedDeltaTime * attackSpeedStat);

        if (isAuthority && _weapons)
        {
            _weapons.CoreCharge = _force / MaxForce;
        }

        SetLoop(CoreChargeLoop, gameObject, 1f, Mathf.Max(MinLoopPitch, _force / MaxForce));

        if (isAuthority && !IsKeyDownAuthority())
        {
            outer.SetNextState(new ShotgunBomb { Force = _force });
        }
    }

    public override void OnExit()
    {
        StopLoop(CoreChargeLoop, gameObject);

        if (isAuthority && _weapons)
        {
            _weapons.CoreCharge = 0f;
        }

        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
        return InterruptPriority.PrioritySkill;
    }
}
