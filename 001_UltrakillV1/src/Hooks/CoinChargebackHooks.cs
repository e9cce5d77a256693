/*
 * Checks generic bullet attacks and the golem laser state against `CoinController.TryChargeback`
 * whenever any coin exists. A successful chargeback stops the bullet from firing, or lets the
 * laser run with its blast neutralised. The laser path temporarily zeroes three static fields
 * shared by every `FireLaser` and restores them afterwards. `Init` attaches both hooks.
 */
using RoR2;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.Hooks;

public static class CoinChargebackHooks
{
    public static void Init()
    {
        On.RoR2.BulletAttack.Fire += BulletAttack_Fire;
        On.EntityStates.GolemMonster.FireLaser.OnEnter += FireLaser_OnEnter;
    }

    // A bullet that a coin charges back is not fired at all.
    private static void BulletAttack_Fire(On.RoR2.BulletAttack.orig_Fire orig, BulletAttack self)
    {
        // `AnyCoins` is tested first, so the ray test is skipped when no coins exist. A bullet
        // without an owner always falls through to the normal fire.
        if (CoinController.AnyCoins && self.owner
            && CoinController.TryChargeback(new Ray(self.origin, self.aimVector), self.maxDistance, self.owner, self.damage))
        {
            return;
        }
        orig(self);
    }

    // When a coin charges back the laser, the state still runs but its blast
    // deals no damage, radius or force.
    private static void FireLaser_OnEnter(On.EntityStates.GolemMonster.FireLaser.orig_OnEnter orig, EntityStates.GolemMonster.FireLaser self)
    {
        var chargebacked = false;
        // Only the authority side attempts the chargeback, so each laser is tested once rather
        // than on every peer.
        if (CoinController.AnyCoins && self.isAuthority && self.characterBody)
        {
            var ray = self.GetAimRay();
            // The ray keeps the aim origin but uses the state's `laserDirection`. Chargeback
            // damage is body damage times the coefficient; for example, 20 × 2 gives 40.
            ray.direction = self.laserDirection;
            chargebacked = CoinController.TryChargeback(ray, 1000f, self.gameObject,
                self.characterBody.damage * EntityStates.GolemMonster.FireLaser.damageCoefficient);
        }
        if (!chargebacked)
        {
            orig(self);
            return;
        }
        // These are statics shared by every `FireLaser`, so they are saved first. The `finally`
        // block restores them, so other lasers deal normal damage even if `orig` throws.
        var damageCoefficient = EntityStates.GolemMonster.FireLaser.damageCoefficient;
        var blastRadius = EntityStates.GolemMonster.FireLaser.blastRadius;
        var force = EntityStates.GolemMonster.FireLaser.force;
        EntityStates.GolemMonster.FireLaser.damageCoefficient = 0f;
        EntityStates.GolemMonster.FireLaser.blastRadius = 0f;
        EntityStates.GolemMonster.FireLaser.force = 0f;
        try
        {
            orig(self);
        }
        finally
        {
            EntityStates.GolemMonster.FireLaser.damageCoefficient = damageCoefficient;
            EntityStates.GolemMonster.FireLaser.blastRadius = blastRadius;
            EntityStates.GolemMonster.FireLaser.force = force;
        }
    }
}
