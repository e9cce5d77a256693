// Stand-in for the game (RoR2.Networking): the game's network manager, here only so that the namespace the plug-in imports exists.
using UnityEngine;

namespace RoR2.Networking
{
    public class NetworkManagerSystem : MonoBehaviour { }
}
