// Stand-in for the game (RoR2): NetworkStateMachine lists the body's state machines that are networked.
using UnityEngine.Networking;

namespace RoR2
{
    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
