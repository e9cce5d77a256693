// Stand-in for Unity's engine (UnityEngine.Networking): NetworkBehaviour; this process is both server and client.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId { get { var ni = GetComponent<NetworkIdentity>(); return ni ? ni.netId : NetworkInstanceId.Zero; } }
    }
}
