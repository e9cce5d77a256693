// Stand-in for the game (RoR2): InputBankTest holds a body's aim, move and button inputs as the player or AI sets them.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
        }

        public ButtonState skill1, skill2, skill3, skill4;
        public ButtonState jump, sprint;
        public Vector3 moveVector;
        public Vector2 rawMoveData;
        public ButtonState rawSprintInput;
        private Vector3 _aimDirection = Vector3.forward;

        /// <summary>
        /// This stub has no setter, so the value stays forward, while the game's setter stores the
        /// normalized aim given by the player or AI.
        /// </summary>
        public Vector3 aimDirection
        {
            get => _aimDirection;
        }
        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body && body.aimOriginTransform ? body.aimOriginTransform.position : transform.position;
            }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        public bool IsSkillDown(SkillLocator skillLocator, GenericSkill slot)
        {
            if (!skillLocator) return false;
            if (slot == skillLocator.primary) return skill1.down;
            if (slot == skillLocator.secondary) return skill2.down;
            if (slot == skillLocator.utility) return skill3.down;
            if (slot == skillLocator.special) return skill4.down;
            return false;
        }
    }
}
