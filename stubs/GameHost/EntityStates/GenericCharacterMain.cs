// Stand-in for the game (RoR2, EntityStates): the character main states reading the input bank into motor, jumps and skills.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class BaseCharacterMain : BaseState
    {
        public bool hasCharacterMotor => characterMotor;
        public bool hasCharacterBody => characterBody;
        public bool hasInputBank => inputBank;
        public bool hasSkillLocator => skillLocator;
    }

    public class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived;
        public bool sprintInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            sprintInputReceived |= inputBank.sprint.down;
        }

        public virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            ProcessJump();
            if (hasCharacterBody) characterBody.isSprinting = sprintInputReceived;
            sprintInputReceived = false;
        }

        /// <summary>
        /// This stub sets only the vertical speed, whereas the game's jump also adds horizontal
        /// speed from the move input and plays jump effects.
        /// </summary>
        public virtual void ProcessJump()
        {
            if (!jumpInputReceived || !hasCharacterBody || !hasCharacterMotor) return;
            if (characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                characterMotor.velocity.y = characterBody.jumpPower;
                characterMotor.jumpCount++;
            }
            jumpInputReceived = false;
        }

        public virtual bool CanExecuteSkill(GenericSkill skillSlot) => true;

        public virtual void PerformInputs()
        {
            if (!isAuthority || !hasSkillLocator || !hasInputBank) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        private void HandleSkill(GenericSkill skillSlot, InputBankTest.ButtonState button)
        {
            if (!skillSlot || !skillSlot.skillDef || !button.down) return;
            if (skillSlot.skillDef.mustKeyPress && !button.justPressed) return;
            if (CanExecuteSkill(skillSlot)) skillSlot.ExecuteIfReady();
        }
    }
}
