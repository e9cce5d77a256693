/*
 * Detours the basic player camera mode's look-input collection so the railgun can scale look input
 * for its body. The detour runs the original first, then multiplies the result. If the target or
 * replacement method cannot be found, a warning is logged and look input stays unscaled.
 */
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2.CameraModes;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.Hooks;

public static class RailgunHooks
{
    public static void Init()
    {
        // The method is found by name, including non-public overloads.
        var target = typeof(CameraModePlayerBasic).GetMethod("CollectLookInputInternal",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var replacement = typeof(RailgunHooks).GetMethod(nameof(CollectLookInput), BindingFlags.Static | BindingFlags.NonPublic);
        if (target == null || replacement == null)
        {
            Debug.LogWarning("[UltrakillV1] Railgun: look input hook unavailable, scope sensitivity stays RoR2's");
            return;
        }
        // Detoured through reflection so the replacement gets the args as-is.
        _lookHook = new Hook(target, replacement);
    }

    /// <summary>
    /// Held in a static field so the detour object stays referenced after `Init` returns.
    /// </summary>
    private static Hook _lookHook;

    /// <summary>
    /// Mirrors the target's parameters with the instance first, and the `in`/`out` modifiers match
    /// it.
    /// </summary>
    private delegate void OrigCollectLookInput(CameraModePlayerBasic self, object rawInstanceData, in CameraModeBase.CameraModeContext context, out CameraModeBase.CollectLookInputResult output);

    // Scales the look input by the railgun's sensitivity factor for this body.
    private static void CollectLookInput(OrigCollectLookInput orig, CameraModePlayerBasic self, object rawInstanceData, in CameraModeBase.CameraModeContext context, out CameraModeBase.CollectLookInputResult output)
    {
        orig(self, rawInstanceData, in context, out output);
        var body = context.targetInfo.body;
        if (!body)
        {
            return;
        }
        var factor = V1Railgun.LookSensitivity(body.gameObject);
        // A factor of exactly 1 leaves input untouched. A factor of 0.25 turns look input (8, 4)
        // into (2, 1).
        if (factor != 1f)
        {
            output.lookInput *= factor;
        }
    }
}
