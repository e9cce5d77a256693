/*
 * Freezes a non-player character in place after a parry. Apply, on the server, forces this state
 * as an interrupt on the target's main state machine and resets the other idle-listed machines to
 * Idle. While the state runs, the animator is paused and one anti-gravity grant is added. Every
 * fixed tick clears all velocity and movement. OnExit undoes the animator and gravity changes, and
 * Duration is serialized so networked copies time out together.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.SkillStates
{
    public class V1ParryFreezeState : EntityState
    {
        public float Duration = 0.25f;

        private Animator _animator;
        private float _animatorSpeed = 1f;
        private bool _gravityDisabled;

        public static void Apply(CharacterBody body, float duration)
        {
            // Players, non-server calls, missing bodies and non-positive durations are ignored.
            if (!NetworkServer.active || !body || body.isPlayerControlled || duration <= 0f) return;

            SetStateOnHurt soh = body.GetComponent<SetStateOnHurt>();
            // Only bodies that SetStateOnHurt allows to be stunned can be frozen.
            if (!soh || !soh.canBeStunned || !soh.targetStateMachine) return;

            soh.targetStateMachine.SetInterruptState(
                new V1ParryFreezeState { Duration = duration },
                InterruptPriority.Death);

            if (soh.idleStateMachine == null) return;
            foreach (EntityStateMachine idle in soh.idleStateMachine)
                if (idle) idle.SetNextState(new Idle());
        }

        public override void OnEnter()
        {
            base.OnEnter();
            _animator = GetModelAnimator();
            if (_animator)
            {
                // The previous speed is kept so OnExit can restore it rather than forcing 1.
                _animatorSpeed = _animator.speed;
                _animator.speed = 0f;
            }
            if (characterMotor)
            {
                CharacterGravityParameters gravity = characterMotor.gravityParameters;
                // Gravity parameters are copied out, changed and assigned back as a whole struct.
                // The flag records that this state added the grant.
                gravity.channeledAntiGravityGranterCount += 1;
                characterMotor.gravityParameters = gravity;
                _gravityDisabled = true;
            }
            Hold();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        private void Hold()
        {
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
            }
            if (rigidbodyMotor) rigidbodyMotor.moveVector = Vector3.zero;
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity = Vector3.zero;
        }

        public override void OnExit()
        {
            if (_animator) _animator.speed = _animatorSpeed;
            // The grant is removed only if OnEnter added it, which keeps the counter balanced.
            if (_gravityDisabled && characterMotor)
            {
                CharacterGravityParameters gravity = characterMotor.gravityParameters;
                gravity.channeledAntiGravityGranterCount -= 1;
                characterMotor.gravityParameters = gravity;
            }
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The field order here must match OnDeserialize.
            writer.Write(Duration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            Duration = reader.ReadSingle();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
