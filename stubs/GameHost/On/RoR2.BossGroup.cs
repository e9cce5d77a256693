// Stand-in for the hook events (MonoMod HookGen On.RoR2.BossGroup): the DropRewards event for its subscribers; nothing here calls DropRewards.
namespace On.RoR2
{
    public static class BossGroup
    {
        public delegate void orig_DropRewards(global::RoR2.BossGroup self);
        public delegate void hook_DropRewards(orig_DropRewards orig, global::RoR2.BossGroup self);
        public static event hook_DropRewards DropRewards;
    }
}
