/*
 * A short state that, on the authority only, fires one rocket through V1RocketLauncher if the
 * launcher reports CanFire. It returns to the main state after 0.1 s, a time not scaled by attack
 * speed, and its Any priority lets any other state cut it short.
 */
using EntityStates;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.SkillStates;

public class RocketFire : BaseSkillState
{
    public const float Duration = 0.1f;

    public override void OnEnter()
    {
        base.OnEnter();
        StartAimMode(GetAimRay());

        if (!isAuthority)
        {
            return;
        }

        var rockets = GetComponent<V1RocketLauncher>();
        if (rockets && rockets.CanFire)
        {
            rockets.ShootRocket();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        
        if (isAuthority && fixedAge >= Duration)
        {
            outer.SetNextStateToMain();
        }
    }

    public override InterruptPriority GetMinimumInterruptPriority()
    {
        return InterruptPriority.Any;
    }
}
