// Stand-in for the game (RoR2): LayerIndex names the game's physics layers and masks.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        private LayerIndex(int layer) { intVal = layer; }

        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(10);
        public static readonly LayerIndex debris = new LayerIndex(13);
        public static readonly LayerIndex ragdoll = new LayerIndex(20);

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
            public static readonly LayerMask characterBodiesOrDefault = defaultLayer.mask | (1 << 9);
        }
    }
}
