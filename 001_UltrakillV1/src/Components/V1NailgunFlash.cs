/*
 * Plays a short muzzle flash. Awake gives each child sprite a random roll and schedules the
 * object's destruction after Lifetime; each frame sprites lose alpha and shrink, and lights lose
 * range, until that point.
 */
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>Randomly rotated sprites plus lights, fading and shrinking for ~0.1s.</summary>
    public class V1NailgunFlash : MonoBehaviour
    {
        public const float Lifetime = 0.1f;
        public const float SpriteFadeSpeed = 37.5f;   // shader-color alpha units per second
        public const float SpriteShrinkSpeed = 37.5f; // local scale units per second
        public const float LightFadeSpeed = 200f;
        public const float BurnOutLightFadeSpeed = 75f;

        /// <summary>
        /// Per-instance, defaulting to LightFadeSpeed; at 200 per second a light loses 20 range
        /// units over the 0.1-second Lifetime.
        /// </summary>
        public float LightFade = LightFadeSpeed;

        private SpriteRenderer[] _sprites;
        private Light[] _lights;

        private void Awake()
        {
            _sprites = GetComponentsInChildren<SpriteRenderer>(true);
            _lights = GetComponentsInChildren<Light>(true);

            foreach (var sprite in _sprites)
                sprite.transform.Rotate(new Vector3(0, 0, 1) * UnityEngine.Random.Range(0, 360));

            Object.Destroy(gameObject, Lifetime);
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            foreach (var sprite in _sprites)
            {
                if (!sprite)
                    continue;

                Color col = sprite.color;
                // Alpha isn't clamped; at 37.5 per second a sprite at alpha 1 vanishes in about
                // 0.027 seconds.
                col.a -= SpriteFadeSpeed * dt;
                sprite.color = col;

                Transform tr = sprite.transform;
                // Vector3.Max stops the scale at zero instead of flipping it negative.
                tr.localScale = Vector3.Max(Vector3.zero, tr.localScale - Vector3.one * (SpriteShrinkSpeed * dt));
            }

            foreach (var flashlight in _lights)
            {
                if (flashlight)
                    flashlight.range = Mathf.Max(flashlight.range - LightFade * dt, 0f);
            }
        }
    }
}
