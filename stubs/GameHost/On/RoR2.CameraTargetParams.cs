// Stand-in for the hook events (MonoMod HookGen On.RoR2.CameraTargetParams): the RequestAimType event for its subscribers; nothing here calls RequestAimType.
namespace On.RoR2
{
    public static class CameraTargetParams
    {
        public delegate global::RoR2.CameraTargetParams.AimRequest orig_RequestAimType(global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        public delegate global::RoR2.CameraTargetParams.AimRequest hook_RequestAimType(orig_RequestAimType orig, global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        public static event hook_RequestAimType RequestAimType;
    }
}
