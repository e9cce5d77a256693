// Stand-in for Unity's engine (UnityEngine.Networking): NetworkIdentity, given a netId on Awake and found by it in this process.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        static uint nextId = 1;
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        public NetworkInstanceId netId { get; private set; }
        public bool hasAuthority => true;
        public bool localPlayerAuthority { get; }

        void Awake()
        {
            netId = new NetworkInstanceId(nextId++);
            spawned[netId] = this;
        }
        void OnDestroy() => spawned.Remove(netId);

        internal static GameObject Find(NetworkInstanceId id) => spawned.TryGetValue(id, out var ni) && ni ? ni.gameObject : null;
    }
}
