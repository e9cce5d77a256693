// Stand-in for the hook events (MonoMod HookGen On.RoR2.CharacterMotor): PreMove runs its chain.
namespace On.RoR2
{
    public static class CharacterMotor
    {
        public delegate void orig_PreMove(global::RoR2.CharacterMotor self, float deltaTime);
        public delegate void hook_PreMove(orig_PreMove orig, global::RoR2.CharacterMotor self, float deltaTime);
        public static event hook_PreMove PreMove;
        internal static orig_PreMove ChainPreMove(orig_PreMove body) => HookChain.Fold(PreMove, body, (h, o) => (s, d) => h(o, s, d));
    }
}
