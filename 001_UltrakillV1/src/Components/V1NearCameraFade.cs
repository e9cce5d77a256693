using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// While a scene camera follows a V1 body from close up, nearby renderers of the body and of
    /// tracked effects are faded per-material (through the _Fade/_TintColor/_Color properties)
    /// or hidden outright, and restored after rendering.
    /// </summary>
    public static class V1NearCameraFade
    {
        // Distances from the camera to the renderer's closest bounds point.
        public const float FullyHiddenDistance = 0.4f;
        public const float FullyVisibleDistance = 2f;
        // Text can't be faded by fraction, so it hides once partially faded.
        public const float TextHideFade = 0.6f;

        private static readonly HashSet<GameObject> Tracked = new HashSet<GameObject>();
        private static readonly List<GameObject> Dead = new List<GameObject>();
        private static readonly List<Renderer> Buffer = new List<Renderer>();
        private static readonly int FadeId = Shader.PropertyToID("_Fade");
        private static readonly int TintColorId = Shader.PropertyToID("_TintColor");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private struct Saved
        {
            public Renderer Renderer;
            public bool Disabled;
            public MaterialPropertyBlock Block;
        }

        private static readonly List<Saved> Changed = new List<Saved>();
        private static readonly Stack<MaterialPropertyBlock> BlockPool = new Stack<MaterialPropertyBlock>();

        public static void Init()
        {
            RoR2.SceneCamera.onSceneCameraPreCull += OnPreCull;
            RoR2.SceneCamera.onSceneCameraPostRender += OnPostRender;

            // Experience orbs, orb effects and temporary visual effects are faded too: track them as they start.
            On.RoR2.ExperienceOrbBehavior.Start += (orig, self) =>
            {
                orig(self);
                Track(self.gameObject);
            };
            On.RoR2.Orbs.OrbEffect.Start += (orig, self) =>
            {
                orig(self);
                Track(self.gameObject);
            };
            On.RoR2.TemporaryVisualEffect.Start += (orig, self) =>
            {
                orig(self);
                Track(self.gameObject);
            };
        }

        private static void Track(GameObject gameObject)
        {
            if (gameObject)
                Tracked.Add(gameObject);
        }

        private static void OnPreCull(RoR2.SceneCamera sceneCamera)
        {
            // Any leftover changes are undone before a new pass, so each camera starts from the
            // real state.
            Restore();

            RoR2.CameraRigController rig = sceneCamera ? sceneCamera.cameraRigController : null;
            GameObject body = rig ? rig.target : null;
            if (!body || !body.GetComponent<V1MovementController>())
                return;

            Vector3 eye = sceneCamera.transform.position;

            Dead.Clear();
            foreach (var effect in Tracked)
            {
                // Destroyed objects are collected first, since removing from a HashSet while
                // iterating it throws.
                if (!effect)
                    Dead.Add(effect);
                else if (effect.activeInHierarchy)
                {
                    effect.GetComponentsInChildren(false, Buffer);
                    foreach (var renderer in Buffer)
                        Fade(renderer, eye, false);
                }
            }
            foreach (var effect in Dead)
                Tracked.Remove(effect);

            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            Transform modelTransform = characterBody && characterBody.modelLocator ? characterBody.modelLocator.modelTransform : null;
            if (modelTransform)
            {
                modelTransform.GetComponentsInChildren(false, Buffer);

                foreach (var renderer in Buffer)
                    Fade(renderer, eye, true);
            }
        }

        private static void Fade(Renderer renderer, Vector3 eye, bool onlyWithoutFadeSupport)
        {
            if (!renderer || !renderer.enabled)
                return;

            // Materials with a _Fade property are faded through it.
            Material material = renderer.sharedMaterial;
            bool fadeSupport = material && material.HasProperty(FadeId);
            if (onlyWithoutFadeSupport && fadeSupport)
                return; // the model pass only handles materials that don't support fade

            Bounds bounds = renderer.bounds;
            // Distance 0.4 gives fade 0, 2 gives 1, and 1.2 gives 0.5.
            float fade = Mathf.Clamp01((Vector3.Distance(bounds.ClosestPoint(eye), eye) - FullyHiddenDistance) / (FullyVisibleDistance - FullyHiddenDistance));
            if (fade >= 0.999f)
                return; // fully visible

            // Text is only hidden, never faded by fraction.
            bool text = renderer.GetComponent<TMPro.TMP_Text>();

            // Text hides early; low fractions and material-less renderers below half hide outright.
            if (fade <= 0.02f || (text && fade < TextHideFade) || (!material && fade < 0.5f))
            {
                renderer.enabled = false;
                Changed.Add(new Saved { Renderer = renderer, Disabled = true });
                return;
            }

            // Text and material-less renderers are otherwise left as they are.
            if (text || !material)
                return;

            // prior keeps the renderer's own block so Restore can put it back exactly.
            MaterialPropertyBlock prior = BlockPool.Count > 0 ? BlockPool.Pop() : new MaterialPropertyBlock();
            prior.Clear();
            renderer.GetPropertyBlock(prior);

            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);

            if (fadeSupport)
                block.SetFloat(FadeId, fade);
            else if (material.HasProperty(TintColorId))
            {
                Color tint = prior.isEmpty ? material.GetColor(TintColorId) : prior.GetColor(TintColorId);
                // An empty or zero tint in the prior block falls back to the material colour.
                if (tint == default(Color)) tint = material.GetColor(TintColorId);
                tint.a *= fade;
                block.SetColor(TintColorId, tint);
            }
            else if (material.HasProperty(ColorId))
            {
                // The renderer's own colour is faded, as with the tint above.
                Color color = prior.isEmpty ? material.GetColor(ColorId) : prior.GetColor(ColorId);
                if (color == default(Color)) color = material.GetColor(ColorId);
                color.a *= fade;
                block.SetColor(ColorId, color);
            }
            else
            {
                // Renderers with no fadeable colour return their pooled block and are only hidden
                // below half fade.
                BlockPool.Push(prior);
                if (fade < 0.5f)
                {
                    renderer.enabled = false;
                    Changed.Add(new Saved { Renderer = renderer, Disabled = true });
                }
                return;
            }

            renderer.SetPropertyBlock(block);
            // Saved after the change so the post-render pass reapplies prior.
            Changed.Add(new Saved { Renderer = renderer, Block = prior });
        }

        private static void OnPostRender(RoR2.SceneCamera sceneCamera) => Restore();

        private static void Restore()
        {
            foreach (var entry in Changed)
            {
                if (entry.Renderer)
                {
                    if (entry.Disabled)
                        entry.Renderer.enabled = true;

                    if (entry.Block != null)
                    {
                        entry.Renderer.SetPropertyBlock(entry.Block);
                        // Restored blocks return to the pool for reuse by later Fade calls.
                        BlockPool.Push(entry.Block);
                    }
                }
            }
            Changed.Clear();
        }
    }
}
