/*
 * Patches the jump-damage-strike item so this survivor starts charging while grounded and moving,
 * after the original update has run. The original keeps full control whenever it has already begun
 * charging.
 */
using RoR2;
using RoR2.Items;
using UltrakillV1.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Hooks;

public static class ItemCompatHooks
{
    public static void Init()
    {
        On.RoR2.Items.JumpDamageStrikeBodyBehavior.FixedUpdate += JumpDamageStrike_FixedUpdate;
    }

    // If the game didn't start charging this survivor, start it anyway while
    // grounded and moving faster than a small speed threshold.
    private static void JumpDamageStrike_FixedUpdate(On.RoR2.Items.JumpDamageStrikeBodyBehavior.orig_FixedUpdate orig, JumpDamageStrikeBodyBehavior self)
    {
        // Captured before `orig` runs, so the speed is measured from the position at the start of
        // this step.
        var prevPosition = self.prevPosition;
        orig(self);
        if (self.isCharging || !self.body || !self.motor || !self.body.GetComponent<V1MovementController>())
        {
            return;
        }
        // For example, moving 0.02 units over a 0.02 s step gives 1 unit/s, which is above 0.5, so
        // charging starts. A zero `deltaTime` gives 0 and skips.
        var speed = Time.deltaTime > 0f ? (self.body.transform.position - prevPosition).magnitude / Time.deltaTime : 0f;
        if (!self.motor.isGrounded || speed <= 0.5f)
        {
            return;
        }
        self.isCharging = true;
        var buffCount = self.body.GetBuffCount(RoR2.DLC3Content.Buffs.JumpDamageStrikeCharge);
        // The charge itself is updated only on the server, while display instances are refreshed
        // on every peer.
        if (NetworkServer.active)
        {
            self.UpdateCharge(buffCount);
        }
        self.UpdateDisplayInstances(true);
    }
}
