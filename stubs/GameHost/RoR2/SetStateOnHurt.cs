// Stand-in for the game (RoR2): body parts the plug-in looks for: SetStateOnHurt (which machines a stun interrupts), AntiGravityForce, ApplyTorqueOnStart.
using UnityEngine;

namespace RoR2
{
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
    }

    public class AntiGravityForce : MonoBehaviour { }

    public class ApplyTorqueOnStart : MonoBehaviour { }
}
