// Stand-in for Unity's engine (UnityEngine.Networking): NetworkServer, NetworkClient and ClientScene for one process that is host.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; } = true;
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.Find(netId);
    }

    public class NetworkClient
    {
        public static bool active { get; } = true;
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.Find(netId);
    }
}
