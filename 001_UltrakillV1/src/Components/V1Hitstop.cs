/*
 * Gives a brief hitstop freeze to the body this machine has authority over. ParryFlash plays the
 * sounds, HUD flash, light and camera shake, then calls Begin. Begin saves the velocity, adds one
 * anti-gravity grant and freezes the viewmodel. FixedUpdate zeroes the velocity each step and
 * counts down, and End restores the velocity, gravity and viewmodel. A Begin during a freeze only
 * extends it.
 */
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    public class V1Hitstop : MonoBehaviour
    {
        public const float ParryDuration = 0.25f;
        public const float ParryShake = 0.5f;
        public const float ThumpVolume = 1.5f;
        public static readonly Color ParryLightColor = new Color(1f, 0.996f, 0.86f);
        public const float ParryLightIntensity = 20f;
        public const float ParryLightRange = 5.2f;
        public const float ParryLightTime = 0.1f;

        private CharacterBody _body;
        private CharacterMotor _motor;
        private V1ViewmodelController _viewmodel;

        private float _remaining;
        private Vector3 _storedVelocity;
        private bool _gravityDisabled;

        public bool IsFrozen => _remaining > 0f;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _motor = GetComponent<CharacterMotor>();
            _viewmodel = GetComponent<V1ViewmodelController>();
        }

        public void ParryFlash(float duration = ParryDuration)
        {
            if (!_body || !_body.hasEffectiveAuthority)
                return;
            ModSounds.Play(ModSounds.Parry, gameObject, 1f, ThumpVolume);
            ModSounds.Play(ModSounds.ParryFlash, gameObject, 1f, ThumpVolume);
            V1HUD hud = GetComponent<V1HUD>();
            if (hud)
                hud.Flash();
            SpawnParryLight();
            V1CameraShake.Shake(gameObject, ParryShake);
            Begin(duration);
        }

        private void SpawnParryLight()
        {
            GameObject lightObject = new GameObject("V1ParryLight");
            // worldPositionStays false places the light exactly at the aim origin, or at the body
            // when there is none.
            lightObject.transform.SetParent(_body.aimOriginTransform ? _body.aimOriginTransform : transform, false);
            UnityEngine.Light light = lightObject.AddComponent<UnityEngine.Light>();
            light.type = UnityEngine.LightType.Point;
            light.color = ParryLightColor;
            light.intensity = ParryLightIntensity;
            light.range = ParryLightRange;
            light.shadows = UnityEngine.LightShadows.None;
            // The light is removed after 0.1 s.
            Destroy(lightObject, ParryLightTime);
        }

        public void Begin(float duration)
        {
            if (!_body || !_body.hasEffectiveAuthority)
                return;

            // Velocity is saved only when the freeze starts. A later Begin would otherwise store
            // the zeroed velocity.
            if (!IsFrozen)
            {
                _storedVelocity = _motor ? _motor.velocity : Vector3.zero;
                SetGravity(false);
                if (_viewmodel)
                    _viewmodel.SetFrozen(true);
            }

            // Max keeps a shorter request from cutting a longer freeze short.
            _remaining = Mathf.Max(_remaining, duration);
        }

        private void FixedUpdate()
        {
            if (!IsFrozen)
                return;

            if (_motor)
                _motor.velocity = Vector3.zero;

            _remaining -= Time.fixedDeltaTime;
            if (_remaining <= 0f)
                End();
        }

        private void End()
        {
            _remaining = 0f;
            SetGravity(true);
            if (_motor)
                _motor.velocity = _storedVelocity;

            if (_viewmodel)
                _viewmodel.SetFrozen(false);
        }

        private void OnDisable()
        {
            // Restores velocity and gravity if the component is disabled mid-freeze.
            if (IsFrozen)
                End();
        }

        private void SetGravity(bool enabled)
        {
            // The _gravityDisabled guard makes the grant count change at most once in each
            // direction, so no grant is left behind or taken twice.
            if (!_motor || _gravityDisabled == !enabled)
                return;
            CharacterGravityParameters gravity = _motor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += enabled ? -1 : 1;
            _motor.gravityParameters = gravity;
            _gravityDisabled = !enabled;
        }
    }
}
