using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UltrakillV1.Modules;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Drives one of the tuned effects: grows the whole effect from <c>StartScale</c> to its end scale over
    /// <c>Duration</c> while fading its sprites, lines, lights and tinted meshes, optionally turning sprites
    /// to face the viewer, and plays its sound once.
    /// </summary>
    public class V1UkFxDriver : MonoBehaviour
    {
        private static readonly int TintColorId = Shader.PropertyToID("_TintColor");

        public float Duration = 0.3f;
        public float StartScale = 1f;
        public float EndScale = 1f;
        public bool BillboardSprites = true;

        // How much of a tinted mesh's colour remains as it fades.
        public float MeshOpacity = 1f;

        public float ReferenceRadius;
        public string SoundClip;
        public bool HorizontalOnly;

        private Vector3 _baseScale;
        private float _endScale;

        private readonly List<(SpriteRenderer Renderer, Color Colour)> _sprites =
            new List<(SpriteRenderer Renderer, Color Colour)>();

        private readonly List<(LineRenderer Renderer, float Width)> _lines =
            new List<(LineRenderer Renderer, float Width)>();

        private readonly List<(Light Light, float Intensity)> _lights =
            new List<(Light Light, float Intensity)>();

        private readonly List<(Renderer Renderer, Color Tint)> _tinted =
            new List<(Renderer Renderer, Color Tint)>();

        private float _age;
        private MaterialPropertyBlock _block;

        /// <summary>Scales an effect and everything in it that the transform scale does not reach.</summary>
        public static void PrepareWorldScale(GameObject effect, float scale)
        {
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Hierarchy mode lets the root's scale reach every emitter.
                ParticleSystem.MainModule main = particles.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            foreach (TrailRenderer trail in effect.GetComponentsInChildren<TrailRenderer>(true))
            {
                trail.widthMultiplier *= scale;
            }

            foreach (LineRenderer line in effect.GetComponentsInChildren<LineRenderer>(true))
            {
                line.widthMultiplier *= scale;
            }

            foreach (Light pointLight in effect.GetComponentsInChildren<Light>(true))
            {
                pointLight.range *= scale;
            }

            effect.transform.localScale *= scale;
        }

        /// <summary>
        /// How long an effect's emitters run: the longest duration plus maximum start lifetime of its particle
        /// systems.
        /// </summary>
        public static float ParticleLifetime(GameObject effect)
        {
            float longest = 0f;
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                longest = Mathf.Max(longest, main.duration + main.startLifetime.constantMax);
            }

            return longest;
        }

        private void Start()
        {
            _baseScale = transform.localScale;
            _endScale = EndScale;

            EffectComponent effect = GetComponent<EffectComponent>();

            // With a reference radius, the effect's spawned scale sets how far it grows.
            if (ReferenceRadius > 0f && effect && effect.effectData != null)
            {
                // The spawn scale is divided by the reference radius; a scale 7 effect with radius
                // 3.5 grows to 2.
                _endScale = effect.effectData.scale / ReferenceRadius;
            }

            foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
            {
                _sprites.Add((sprite, sprite.color));
            }

            foreach (LineRenderer line in GetComponentsInChildren<LineRenderer>(true))
            {
                _lines.Add((line, line.widthMultiplier));
            }

            foreach (Light spotlight in GetComponentsInChildren<Light>(true))
            {
                _lights.Add((spotlight, spotlight.intensity));
            }

            // Meshes display a material this driver does not own, so a property block is the non-destructive
            // way to set their colour and alpha together.
            foreach (MeshRenderer mesh in GetComponentsInChildren<MeshRenderer>(true))
            {
                if (mesh.sharedMaterial
                    && mesh.sharedMaterial.HasProperty(TintColorId))
                {
                    _tinted.Add((mesh, mesh.sharedMaterial.GetColor(TintColorId)));
                }
            }

            // One block reused for every mesh avoids an allocation per frame.
            _block = new MaterialPropertyBlock();
            ModSounds.Cue cue = ModSounds.FindByClip(SoundClip);
            if (cue != null)
            {
                ModSounds.Play(cue, gameObject, 1f, 1f);
            }

            // Applied once here so the first frame already shows the start scale and full opacity.
            Apply(0f);
        }

        private void LateUpdate()
        {
            _age += Time.deltaTime;
            // Progress clamps at 1, so after Duration everything stays at full size and fully
            // faded.
            Apply(Mathf.Clamp01(_age / Duration));
        }

        private void Apply(float progress)
        {
            float fade = 1f - progress;
            // Growth eases out: at half the duration the effect is already three quarters of the
            // way to its end scale.
            float scale = Mathf.Lerp(StartScale, _endScale, 1f - fade * fade);
            transform.localScale = HorizontalOnly
                ? new Vector3(_baseScale.x * scale, _baseScale.y, _baseScale.z * scale)
                : _baseScale * scale;

            // Sprites are turned to face the view transform when billboarding is on.
            Transform viewer = BillboardSprites ? V1Vfx.ViewTransform() : null;
            foreach ((SpriteRenderer sprite, Color colour) in _sprites)
            {
                if (sprite)
                {
                    sprite.color = new Color(colour.r, colour.g, colour.b, colour.a * fade);
                    if (viewer)
                    {
                        // Facing away from the viewer aims the sprite's forward along the line of
                        // sight, with the viewer's up kept upright.
                        sprite.transform.rotation = Quaternion.LookRotation(
                            sprite.transform.position - viewer.position, viewer.up);
                    }
                }
            }

            foreach ((LineRenderer line, float lineWidth) in _lines)
            {
                if (line)
                {
                    line.widthMultiplier = lineWidth * fade;
                }
            }

            foreach ((Light spotlight, float intensity) in _lights)
            {
                if (spotlight)
                {
                    spotlight.intensity = intensity * fade;
                }
            }

            foreach ((Renderer mesh, Color tint) in _tinted)
            {
                if (!mesh)
                {
                    continue;
                }

                mesh.GetPropertyBlock(_block);
                // With MeshOpacity 0.5 a tinted mesh starts at half its colour and still fades to
                // zero.
                float opacity = fade * MeshOpacity;
                _block.SetColor(TintColorId, new Color(tint.r * opacity, tint.g * opacity, tint.b * opacity, tint.a * opacity));
                mesh.SetPropertyBlock(_block);
            }
        }
    }
}
