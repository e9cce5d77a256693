/*
 * Tracks a single railcannon charge per character, advanced only where the body has authority:
 * Update refills it and drives the hum loop and scope zoom, TryFire spends it and Refill restores
 * it. Fill is what a charge bar can show, reaching 1 exactly when the charge snaps to full.
 */
using RoR2;
using UltrakillV1.Modules;
using UltrakillV1.SkillStates;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Railcannon charge state. The charge fills over time (faster with lower primary cooldown
    /// scale) and snaps to full once it reaches SnapCharge; firing empties it. The electric
    /// railcannon hums while ready and zooms the camera while the secondary is held.
    /// </summary>
    public class V1Railcannon : MonoBehaviour
    {
        public const float FullCharge = 5f;
        // Once the charge reaches this, it snaps to full.
        public const float SnapCharge = 4f;
        public const float ChargePerSecond = 0.25f;
        // Scoped field-of-view factor for the electric railcannon.
        public const float ZoomFovMultiplier = 0.5f; // electric only
        /// <summary>
        /// Starts full, so the first shot needs no wait.
        /// </summary>
        public float Charge = FullCharge;
        public bool IsReady => Charge >= FullCharge;
        public float Fill => Mathf.Clamp01(Charge / SnapCharge);

        CharacterBody _body;
        V1WeaponManager _weapons;
        CameraTargetParams _cameraTargetParams;
        CameraTargetParams.CameraParamsOverrideHandle _zoom;
        bool _humming;

        void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _weapons = GetComponent<V1WeaponManager>();
            _cameraTargetParams = GetComponent<CameraTargetParams>();
        }

        void OnDisable()
        {
            SetZoom(false);
            SetHum(false);
        }

        void Update()
        {
            // Only the authoritative instance advances the charge, so the timer runs in one place.
            if (!_body || !_body.hasEffectiveAuthority)
                return;
            if (Charge < FullCharge)
            {
                var cooldownScale = _body.skillLocator && _body.skillLocator.primary ? _body.skillLocator.primary.cooldownScale : 1f;
                // Example: after firing at scale 1 the charge gains 0.25 per second and takes 16
                // seconds to reach 4, then snaps to 5; scale 0.5 halves that to 8 seconds. The
                // 0.05 floor keeps a zero scale from dividing by zero.
                Charge = Mathf.MoveTowards(Charge, FullCharge, ChargePerSecond * Time.deltaTime / Mathf.Max(0.05f, cooldownScale));
                if (Charge >= SnapCharge)
                {
                    Charge = FullCharge;
                    ModSounds.Play(ModSounds.RailcannonReady, gameObject, 1f, 1f);
                }
            }
            var electric = _weapons && _weapons.CurrentWeapon == V1WeaponManager.WeaponType.RailcannonElectric;
            // Both are set every frame, so switching away from the electric railcannon ends the
            // hum and zoom at once.
            SetHum(electric && IsReady);
            SetZoom(electric && _body.inputBank && _body.inputBank.skill2.down);
        }

        public bool TryFire()
        {
            if (!IsReady)
                return false;
            // A shot empties the whole charge, and the hum stops now instead of on the next
            // Update.
            Charge = 0f;
            SetHum(false);
            return true;
        }

        // Fills the bar at once.
        public void Refill() => Charge = FullCharge;

        void SetHum(bool on)
        {
            // Only a change starts or stops the loop, so calling this each frame does not restart
            // the sound.
            if (on == _humming)
                return;
            _humming = on;
            if (on)
                ModSounds.StartLoop(ModSounds.RailcannonFullLoop, gameObject);
            else
                ModSounds.StopLoop(ModSounds.RailcannonFullLoop, gameObject);
        }

        void SetZoom(bool on)
        {
            if (!_cameraTargetParams)
                return;
            if (on && !_zoom.isValid)
            {
                var data = _cameraTargetParams.cameraParams ? _cameraTargetParams.cameraParams.data : new CharacterCameraParamsData();
                // Halves the current field of view, or 90 when the camera data carries no fov, so
                // 90 becomes 45. The override blends in and out over 0.15 seconds.
                var defaultFov = data.fov.alpha > 0f ? data.fov.value : 90f;
                data.fov = new HG.BlendableTypes.BlendableFloat { value = defaultFov * ZoomFovMultiplier, alpha = 1f };
                _zoom = _cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = data,
                    priority = 1f
                }, 0.15f);
            }
            else if (!on && _zoom.isValid)
            {
                _zoom = _cameraTargetParams.RemoveParamsOverride(_zoom, 0.15f);
            }
        }
    }
}
