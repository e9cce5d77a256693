// Stand-in for the hook events (MonoMod HookGen On.EntityStates.GolemMonster.FireLaser): OnEnter runs its chain.
namespace On.EntityStates.GolemMonster
{
    public static class FireLaser
    {
        public delegate void orig_OnEnter(global::EntityStates.GolemMonster.FireLaser self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.GolemMonster.FireLaser self);
        public static event hook_OnEnter OnEnter;
        internal static orig_OnEnter ChainOnEnter(orig_OnEnter body) => HookChain.Fold(OnEnter, body, (h, o) => s => h(o, s));
    }
}
