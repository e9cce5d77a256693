// Stand-in for the hook events (MonoMod HookGen On.RoR2.GenericPickupController): BodyHasPickupPermission runs its chain.
namespace On.RoR2
{
    public static class GenericPickupController
    {
        public delegate bool orig_BodyHasPickupPermission(global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public delegate bool hook_BodyHasPickupPermission(orig_BodyHasPickupPermission orig, global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public static event hook_BodyHasPickupPermission BodyHasPickupPermission;
        internal static orig_BodyHasPickupPermission ChainBodyHasPickupPermission(orig_BodyHasPickupPermission body) => HookChain.Fold(BodyHasPickupPermission, body, (h, o) => (b, p) => h(o, b, p));
    }
}
