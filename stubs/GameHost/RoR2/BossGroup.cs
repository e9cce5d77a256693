// Stand-in for the game (RoR2): BossGroup, a boss encounter, with its drop position (the game's own drops are not rolled here).
using UnityEngine;

namespace RoR2
{
    public class BossGroup : MonoBehaviour
    {
        public Transform dropPosition;
    }
}
