// Stand-in for the hook events (MonoMod HookGen On.RoR2.RagdollController): the BeginRagdoll event for its subscribers; nothing here calls BeginRagdoll.
namespace On.RoR2
{
    public static class RagdollController
    {
        public delegate void orig_BeginRagdoll(global::RoR2.RagdollController self, global::UnityEngine.Vector3 force);
        public delegate void hook_BeginRagdoll(orig_BeginRagdoll orig, global::RoR2.RagdollController self, global::UnityEngine.Vector3 force);
        public static event hook_BeginRagdoll BeginRagdoll;
    }
}
