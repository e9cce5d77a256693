// Stand-in for the game (RoR2): GlobalEventManager, the game-wide hit events; OnHitEnemy runs its On.* hook chain.
using UnityEngine;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager _instance;

        // The game keeps one for its whole life; here it is made when first asked for.
        public static GlobalEventManager instance
        {
            get
            {
                if (!_instance) _instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
                return _instance;
            }
        }

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) =>
            On.RoR2.GlobalEventManager.ChainOnHitEnemy((s, d, v) => { })(this, damageInfo, victim);
    }
}
