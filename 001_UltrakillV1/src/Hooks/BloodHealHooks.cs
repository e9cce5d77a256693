/*
 * Hooks RoR2's enemy-hit event so that, once the game's own handling has run, an attacker carrying
 * a V1BloodAbsorption component is healed from the hit. The hook builds a DamageReport from the
 * hit and the victim's health component and passes it to ProcessBloodHeal.
 */
using UnityEngine;

namespace UltrakillV1.Hooks
{
    public static class BloodHealHooks
    {
        public static void Init()
        {
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
        }

        private static void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, RoR2.GlobalEventManager self, RoR2.DamageInfo damageInfo, GameObject victim)
        {
            // The original handler runs first, so the heal never replaces or skips the game's
            // on-hit effects.
            orig(self, damageInfo, victim);
            if (damageInfo.attacker != null)
            {
                var blood = damageInfo.attacker.GetComponent<Components.V1BloodAbsorption>();
                if (blood != null)
                {
                    if (victim != null)
                    {
                        var victimBody = victim.GetComponent<RoR2.CharacterBody>();
                        if (victimBody != null)
                        {
                            // Dealt damage is the raw damageInfo.damage; the victim's combined
                            // health is read after orig has run, or 0 when the body has no health
                            // component.
                            var report = new RoR2.DamageReport(damageInfo, victimBody.healthComponent, damageInfo.damage, victimBody.healthComponent ? victimBody.healthComponent.combinedHealth : 0f);

                            blood.ProcessBloodHeal(report);
                        }
                    }
                }
            }
        }
    }
}
