/*
 * Provides shared visuals: glowing line renderers and short flashes. GlowMaterial tints
 * LineBaseMaterial once for each color and caches the result, CreateLine builds a line on that
 * material, and SpawnFlash creates a standalone object that hosts a V1FlashEffect.
 * LineBaseMaterial has to be assigned before the first line or material for a color is requested.
 */
using System.Collections.Generic;
using UltrakillV1.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace UltrakillV1.Modules
{
    // Shared line and flash visuals.
    public static class V1Vfx
    {
        public static Material LineBaseMaterial;
        /// <summary>
        /// Keyed by exact Color value; entries are never removed, so each distinct color keeps its
        /// material.
        /// </summary>
        private static readonly Dictionary<Color, Material> GlowMaterials = new Dictionary<Color, Material>();

        // A tinted copy of the shared line material, cached per color.
        public static Material GlowMaterial(Color color)
        {
            if (GlowMaterials.TryGetValue(color, out var cached))
                return cached;

            var material = ModAssets.TintLineMaterial(LineBaseMaterial, color);
            GlowMaterials[color] = material;
            return material;
        }

        // Prefer the camera RoR2 actually renders from, falling back to Camera.main.
        public static Transform ViewTransform()
        {
            // The first camera rig with a local viewer and a scene camera wins; if there is none
            // and no Camera.main, the result is null.
            foreach (var controller in CameraRigController.readOnlyInstancesList)
            {
                if (controller && controller.localUserViewer != null && controller.sceneCam)
                    return controller.sceneCam.transform;
            }
            var main = Camera.main;
            return main ? main.transform : null;
        }

        public static LineRenderer CreateLine(GameObject owner, Color color, float width, bool billboard = true)
        {
            var lineObject = new GameObject("Line");
            // Parented to the owner, so the line is destroyed with it, even though its points are
            // in world space.
            lineObject.transform.SetParent(owner.transform, false);
            var line = lineObject.AddComponent<LineRenderer>();
            line.useWorldSpace = true;
            line.sharedMaterial = GlowMaterial(color);
            line.startColor = line.endColor = color;
            line.widthMultiplier = width;
            // View alignment turns the line to face the camera; Local uses the line object's own
            // orientation.
            line.alignment = billboard ? LineAlignment.View : LineAlignment.Local;
            line.numCapVertices = 2;
            line.shadowCastingMode = ShadowCastingMode.Off;
            line.receiveShadows = false;
            return line;
        }

        public static V1FlashEffect SpawnFlash(Vector3 position, Color color,
            float size, float duration, Transform follow = null)
        {
            // The flash gets its own root object, so it does not depend on the lifetime of the
            // caller's objects.
            var host = new GameObject("V1Flash");
            host.transform.position = position;
            var flash = host.AddComponent<V1FlashEffect>();
            flash.Setup(color, size, duration, follow);
            return flash;
        }
    }
}
