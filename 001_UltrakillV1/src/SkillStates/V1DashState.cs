/*
 * Utility dash that asks V1MovementController to start a dash on the authority and then stays in
 * this state for BaseDuration. Its PrioritySkill minimum keeps ordinary skills from cutting the
 * dash short.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    public class V1DashState : BaseSkillState
    {
        public static float BaseDuration = 0.25f;

        public override void OnEnter()
        {
            base.OnEnter();

            Components.V1MovementController mc = GetComponent<Components.V1MovementController>();
            if (isAuthority && mc)
                mc.TryDash();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The state still times out and returns to main even when the dash was refused or the
            // controller was missing.
            if (fixedAge >= BaseDuration && isAuthority)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
