// Stand-in for the hook events (MonoMod HookGen On.RoR2.Items.JumpDamageStrikeBodyBehavior): FixedUpdate runs its chain.
namespace On.RoR2.Items
{
    public static class JumpDamageStrikeBodyBehavior
    {
        public delegate void orig_FixedUpdate(global::RoR2.Items.JumpDamageStrikeBodyBehavior self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.Items.JumpDamageStrikeBodyBehavior self);
        public static event hook_FixedUpdate FixedUpdate;
        internal static orig_FixedUpdate ChainFixedUpdate(orig_FixedUpdate body) => HookChain.Fold(FixedUpdate, body, (h, o) => s => h(o, s));
    }
}
