/*
 * Replaces the character's main state so movement follows V1MovementController and V1Hitstop.
 * During a hitstop freeze it zeroes movement and drops jump input. While sliding it forces sprint
 * and keeps moving along the slide. Shopping at V1WeaponTerminal blocks every skill except
 * utility. Jumps go to the controller first, and the base jump runs only if the controller
 * declines.
 */
using EntityStates;
using RoR2;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.SkillStates
{
    public class V1MainState : GenericCharacterMain
    {
        private V1MovementController _movementController;
        private V1Hitstop _hitstop;

        public override void OnEnter()
        {
            base.OnEnter();
            // The components are cached once here, and the null checks below let the state work
            // without them.
            _movementController = GetComponent<V1MovementController>();
            _hitstop = GetComponent<V1Hitstop>();
        }

        private bool IsFrozen => _hitstop && _hitstop.IsFrozen;

        public override void HandleMovements()
        {
            if (IsFrozen)
            {
                if (hasCharacterMotor) characterMotor.moveDirection = Vector3.zero;
                return;
            }
            base.HandleMovements();
        }

        public override void GatherInputs()
        {
            base.GatherInputs();
            bool sliding = _movementController && _movementController.IsSliding;
            // Sprint follows the slide only, so any sprint input from base gathering is
            // overwritten each tick.
            sprintInputReceived = sliding;
            // With little or no stick input, the slide carries on along its stored direction
            // flattened to horizontal. It does so only when that direction is long enough to
            // normalize.
            if (sliding && moveVector.magnitude <= 0.5f)
            {
                Vector3 dir = _movementController.SlideDirection;
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.01f) moveVector = dir.normalized;
            }
        }

        public override bool CanExecuteSkill(GenericSkill skillSlot)
        {
            if (V1WeaponTerminal.IsShopping(characterBody) && skillLocator && skillSlot != skillLocator.utility)
                return false;

            return base.CanExecuteSkill(skillSlot);
        }

        public override void ProcessJump()
        {
            if (IsFrozen) { jumpInputReceived = false; return; }

            if (jumpInputReceived && hasCharacterMotor && _movementController && isAuthority)
            {
                if (_movementController.TryJump() || _movementController.TryWallJump())
                {
                    jumpInputReceived = false;
                    return;
                }
                // Leaving the ground without jumping marks the first jump as used, so the base
                // jump that follows counts as an air jump.
                if (!characterMotor.isGrounded && characterMotor.jumpCount == 0) characterMotor.jumpCount = 1;
            }
            base.ProcessJump();
        }
    }
}
