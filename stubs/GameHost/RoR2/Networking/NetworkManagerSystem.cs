// Stand-in for the game (RoR2.Networking): the game's network manager; this process is host, server and client at once.
using UnityEngine;

namespace RoR2.Networking
{
    public class NetworkManagerSystem : MonoBehaviour { }
}
