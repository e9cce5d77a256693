// Stand-in for the game (RoR2): networked sound events and their catalog; the catalog knows no events here.
using UnityEngine;

namespace RoR2
{
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public string eventName;
    }

    public static class NetworkSoundEventCatalog
    {
        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName) => NetworkSoundEventIndex.Invalid;
    }
}
