/*
 * On authority, asks V1Nailgun to start a burn-out. If it succeeds, the state plays the charge and
 * pump sounds and hands over to NailgunOverheatFire; otherwise it returns to the main state
 * straight away.
 */
using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    public class NailgunHeatsink : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (!isAuthority) return;

            V1Nailgun nailgun = GetComponent<V1Nailgun>();
            if (nailgun && nailgun.TryBurnOut())
            {
                ModSounds.Play(ModSounds.CoreChargeLoop, gameObject, 1.6f, 0.8f);
                ModSounds.Play(ModSounds.ShotgunPump1, gameObject, 0.8f, 1f);
                outer.SetNextState(new NailgunOverheatFire());
            }
            else
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
