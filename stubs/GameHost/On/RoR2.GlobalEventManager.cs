// Stand-in for the hook events (MonoMod HookGen On.RoR2.GlobalEventManager): OnHitEnemy runs its chain.
namespace On.RoR2
{
    public static class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public static event hook_OnHitEnemy OnHitEnemy;
        /// <summary>
        /// HookGen has no such member; in this stub, hooks run only through this fold.
        /// </summary>
        internal static orig_OnHitEnemy ChainOnHitEnemy(orig_OnHitEnemy body) => HookChain.Fold(OnHitEnemy, body, (h, o) => (s, d, v) => h(o, s, d, v));
    }
}
