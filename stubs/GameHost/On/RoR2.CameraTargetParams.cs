// Stand-in for the hook events (MonoMod HookGen On.RoR2.CameraTargetParams): RequestAimType runs its chain.
namespace On.RoR2
{
    public static class CameraTargetParams
    {
        public delegate global::RoR2.CameraTargetParams.AimRequest orig_RequestAimType(global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        public delegate global::RoR2.CameraTargetParams.AimRequest hook_RequestAimType(orig_RequestAimType orig, global::RoR2.CameraTargetParams self, global::RoR2.CameraTargetParams.AimType aimType);
        public static event hook_RequestAimType RequestAimType;
        internal static orig_RequestAimType ChainRequestAimType(orig_RequestAimType body) => HookChain.Fold(RequestAimType, body, (h, o) => (s, a) => h(o, s, a));
    }
}
