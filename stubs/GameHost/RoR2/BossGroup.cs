// Stand-in for the game (RoR2): BossGroup, a boss encounter; DropRewards runs its On.* hook chain (the game's own drops are not rolled here).
using UnityEngine;

namespace RoR2
{
    public class BossGroup : MonoBehaviour
    {
        public Transform dropPosition;

        public void DropRewards() => On.RoR2.BossGroup.ChainDropRewards(s => { })(this);
    }
}
