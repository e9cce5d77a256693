/*
 * Adds one to base move speed for every body carrying a movement controller, through R2API's stat
 * coefficient event.
 */
using R2API;
using RoR2;
using UltrakillV1.Components;

namespace UltrakillV1.Hooks;

public static class StatRecalculationHooks
{
    public static void Init()
    {
        RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
    }

    private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
    {
        if (sender && sender.GetComponent<V1MovementController>() != null)
        {
            // Added to base speed before multipliers, so base 7 becomes 8 and then scales.
            args.baseMoveSpeedAdd += 1;
        }
    }
}
