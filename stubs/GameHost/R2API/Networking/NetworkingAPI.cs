// Stand-in for R2API's NetworkingAPI (R2API.Networking): registered message types, and NetworkDestination.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte
    {
        Clients = 1,
        Server = 2,
    }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> Registered = new HashSet<Type>();

        public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new() =>
            Registered.Add(typeof(TMessage));
    }
}
