// Stand-in for the game (RoR2.HudOverlay): HUD overlays a body asks for; with no HUD here none is ever instantiated.
using System;
using UnityEngine;

namespace RoR2.HudOverlay
{
    public struct OverlayCreationParams
    {
        public GameObject prefab;
        public string childLocatorEntry;
    }

    public class OverlayController
    {
        public readonly GameObject owner;
        public readonly OverlayCreationParams creationParams;
        public float alpha = 1f;

        public event Action<OverlayController, GameObject> onInstanceAdded;
        public event Action<OverlayController, GameObject> onInstanceRemove;

        internal OverlayController(GameObject owner, OverlayCreationParams creationParams)
        {
            this.owner = owner;
            this.creationParams = creationParams;
        }
    }

    public static class HudOverlayManager
    {
        /// <summary>
        /// This stub makes no instance and fires no event, while the game instantiates the prefab
        /// on the owner's HUD.
        /// </summary>
        public static OverlayController AddOverlay(GameObject owner, OverlayCreationParams overlayCreationParams) => new OverlayController(owner, overlayCreationParams);
        public static void RemoveOverlay(OverlayController overlayController) { }
    }
}
