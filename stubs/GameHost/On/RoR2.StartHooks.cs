// Stand-in for the hook events (MonoMod HookGen On.RoR2.*): the Start hooks of ExperienceOrbBehavior, TemporaryVisualEffect and Orbs.OrbEffect run their chains.
namespace On.RoR2
{
    public static class ExperienceOrbBehavior
    {
        public delegate void orig_Start(global::RoR2.ExperienceOrbBehavior self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.ExperienceOrbBehavior self);
        public static event hook_Start Start;
        internal static orig_Start ChainStart(orig_Start body) => HookChain.Fold(Start, body, (h, o) => s => h(o, s));
    }

    public static class TemporaryVisualEffect
    {
        public delegate void orig_Start(global::RoR2.TemporaryVisualEffect self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.TemporaryVisualEffect self);
        public static event hook_Start Start;
        internal static orig_Start ChainStart(orig_Start body) => HookChain.Fold(Start, body, (h, o) => s => h(o, s));
    }
}

namespace On.RoR2.Orbs
{
    public static class OrbEffect
    {
        public delegate void orig_Start(global::RoR2.Orbs.OrbEffect self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.Orbs.OrbEffect self);
        public static event hook_Start Start;
        internal static orig_Start ChainStart(orig_Start body) => HookChain.Fold(Start, body, (h, o) => s => h(o, s));
    }
}
