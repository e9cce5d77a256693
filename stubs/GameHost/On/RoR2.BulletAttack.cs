// Stand-in for the hook events (MonoMod HookGen On.RoR2.BulletAttack): Fire runs its chain.
namespace On.RoR2
{
    public static class BulletAttack
    {
        public delegate void orig_Fire(global::RoR2.BulletAttack self);
        public delegate void hook_Fire(orig_Fire orig, global::RoR2.BulletAttack self);
        public static event hook_Fire Fire;
        internal static orig_Fire ChainFire(orig_Fire body) => HookChain.Fold(Fire, body, (h, o) => s => h(o, s));
    }
}
