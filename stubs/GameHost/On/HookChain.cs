// Stand-in for the hook events (MonoMod HookGen On.*): folds a hook event's subscribers around the original body, as a detour chain would.
using System;

namespace On
{
    internal static class HookChain
    {
        // Each hook wraps the chain built so far, so the hook added last runs first, as with detours.
        internal static TOrig Fold<TOrig, THook>(THook hooks, TOrig orig, Func<THook, TOrig, TOrig> wrap)
            where TOrig : Delegate where THook : Delegate
        {
            if (hooks == null) return orig;
            foreach (THook hook in hooks.GetInvocationList()) orig = wrap(hook, orig);
            return orig;
        }
    }
}
