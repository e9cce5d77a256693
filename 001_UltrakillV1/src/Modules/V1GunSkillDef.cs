/*
 * Lets a skill report ready only when the stock SkillDef checks pass and the matching V1 weapon
 * helper on the same object agrees; Gate picks which helper property is read.
 */
using UltrakillV1.Components;
using RoR2;
using RoR2.Skills;

namespace UltrakillV1.Modules
{
    // Skill def whose readiness is gated by the weapon helper that owns the control.
    public class V1GunSkillDef : SkillDef
    {
        public enum ReadyGate
        {
            GunReady,
            CoreEject,
            Railcannon,
            PiercerBeam,
            Fist,
            Rocket,
            Railgun,
        }

        /// <summary>
        /// Set per skill asset. Left unset, it is GunReady, the first member, which falls through
        /// to IsGunReady.
        /// </summary>
        public ReadyGate Gate;

        public override bool IsReady(GenericSkill skillSlot)
        {
            // The base cooldown and stock checks come first, so a helper can only block readiness,
            // never grant it.
            if (!base.IsReady(skillSlot)) return false;

            // Rocket, Railgun and Railcannon sit on their own helpers, off
            // V1WeaponManager. A missing helper does not block the skill.
            if (Gate == ReadyGate.Rocket)
            {
                V1RocketLauncher launcher = skillSlot ? skillSlot.GetComponent<V1RocketLauncher>() : null;
                return !launcher || launcher.CanFire;
            }

            if (Gate == ReadyGate.Railgun)
            {
                V1Railgun railgun = skillSlot ? skillSlot.GetComponent<V1Railgun>() : null;
                return !railgun || railgun.CanFire;
            }

            if (Gate == ReadyGate.Railcannon)
            {
                V1Railcannon cannon = skillSlot ? skillSlot.GetComponent<V1Railcannon>() : null;
                return !cannon || cannon.IsReady;
            }

            // A null slot or a missing manager reports ready, as with the other helpers.
            V1WeaponManager weaponManager = skillSlot ? skillSlot.GetComponent<V1WeaponManager>() : null;
            if (!weaponManager) return true;

            if (Gate == ReadyGate.PiercerBeam) return weaponManager.PiercerBeamReady;
            if (Gate == ReadyGate.Fist) return weaponManager.CanPunch;
            if (Gate == ReadyGate.CoreEject) return weaponManager.CanEjectCore;
            return weaponManager.IsGunReady;
        }
    }
}
