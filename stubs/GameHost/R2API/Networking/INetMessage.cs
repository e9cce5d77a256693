// Stand-in for R2API's message interfaces (R2API.Networking): Send delivers a registered message in this process, through a NetworkWriter/NetworkReader round trip into a fresh copy, then OnReceived.
using System;
using UnityEngine.Networking;

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        // This process is the host: the server part receives what goes to the server, its client part
        // what goes to the clients. An unregistered type has no receiver.
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            bool here = destination.HasFlag(NetworkDestination.Server) && NetworkServer.active
                || destination.HasFlag(NetworkDestination.Clients) && NetworkClient.active;
            if (!here || !NetworkingAPI.Registered.Contains(message.GetType())) return;

            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(message.GetType());
            received.Deserialize(new NetworkReader(writer.ToArray()));
            received.OnReceived();
        }
    }
}
