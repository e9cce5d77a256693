// Stand-in for the game (RoR2): CharacterMotor keeps a body's velocity, grounding and jumps; PreMove runs its On.* hook chain from FixedUpdate.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int antiGravityNeutralizerCount;
        public int channeledAntiGravityGranterCount;

        public bool CheckShouldUseGravity() => environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0 || antiGravityNeutralizerCount > 0;
    }

    public class CharacterMotor : NetworkBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public int jumpCount;
        public bool isGrounded;
        public bool isAirControlForced;
        public float gravityScale = 1f;
        private CharacterGravityParameters _gravityParameters;

        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
        public CharacterBody body => GetComponent<CharacterBody>();
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);
        public CharacterGravityParameters gravityParameters
        {
            get => _gravityParameters;
            set => _gravityParameters = value;
        }
        public bool useGravity => _gravityParameters.CheckShouldUseGravity();
        public bool isFlying { get; }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f) return;
            velocity += force / mass;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        private void FixedUpdate()
        {
            // This stub moves the transform straight by velocity with no collision, unlike the
            // game, where the KinematicCharacterMotor sweeps its capsule against the world and
            // sets grounding.
            float dt = Time.fixedDeltaTime;
            PreMove(dt);
            transform.position += velocity * dt;
        }

        private void PreMove(float deltaTime) => On.RoR2.CharacterMotor.ChainPreMove((s, d) => s.OrigPreMove(d))(this, deltaTime);

        private void OrigPreMove(float deltaTime)
        {
            CharacterBody b = body;
            Vector3 wish = moveDirection * (b ? b.moveSpeed : 0f);
            float accel = (b ? b.acceleration : 80f) * (isGrounded || isAirControlForced ? 1f : airControl);
            Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), new Vector3(wish.x, 0f, wish.z), accel * deltaTime);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded && useGravity && !isFlying) velocity.y += Physics.gravity.y * gravityScale * deltaTime;
        }
    }
}
