// Stand-in for the game (RoR2): local users and network users of this process; none exist until the host makes them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking;

namespace RoR2
{
    public class LocalUser
    {
        public CameraRigController cameraRigController;
        public CharacterBody cachedBody;
    }

    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> LocalUsers = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = new ReadOnlyCollection<LocalUser>(LocalUsers);
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> Instances = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = new ReadOnlyCollection<NetworkUser>(Instances);
        /// <summary>
        /// Nothing in this stub raises this event, while the game raises it on the server when a
        /// network user has loaded a scene.
        /// </summary>
        public static event Action<NetworkUser> onNetworkUserLoadedSceneServer;


        private void OnEnable() => Instances.Add(this);
        private void OnDisable() => Instances.Remove(this);
    }
}
