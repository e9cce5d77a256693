// Stand-in for the hook events (MonoMod HookGen On.RoR2.GenericPickupController): the BodyHasPickupPermission event for its subscribers; nothing here calls BodyHasPickupPermission.
namespace On.RoR2
{
    public static class GenericPickupController
    {
        public delegate bool orig_BodyHasPickupPermission(global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public delegate bool hook_BodyHasPickupPermission(orig_BodyHasPickupPermission orig, global::RoR2.CharacterBody body, global::RoR2.UniquePickup pickupState);
        public static event hook_BodyHasPickupPermission BodyHasPickupPermission;
    }
}
