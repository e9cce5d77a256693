// Stand-in for R2API's RecalculateStatsAPI (R2API.RecalculateStats): its event runs from CharacterBody.RecalculateStats.
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float baseMoveSpeedAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        // Called by the stand-in's CharacterBody.RecalculateStats, which adds what the handlers gave.
        internal static StatHookEventArgs Collect(CharacterBody sender)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(sender, args);
            return args;
        }
    }
}
