// Stand-in for the game's character controller (KinematicCharacterController, shipped with RoR2): the capsule mover under CharacterMotor, keeping its values.
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public Collider GroundCollider;
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CharacterGroundingReport GroundingStatus;
        public float CurrentCapsuleRadius = 0.5f;
        public float CurrentCapsuleHeight = 1.82f;
        public float CurrentCapsuleYOffset;
        private float _mustUngroundTime;

        public Vector3 TransientPosition => transform.position;

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CurrentCapsuleRadius = radius;
            CurrentCapsuleHeight = height;
            CurrentCapsuleYOffset = yOffset;
        }

        public void ForceUnground(float time = 0.1f)
        {
            GroundingStatus.IsStableOnGround = false;
            GroundingStatus.FoundAnyGround = false;
            _mustUngroundTime = time;
        }
    }
}
