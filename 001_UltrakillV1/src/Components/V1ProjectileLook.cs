using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Shows rocket and cannonball projectiles as sprites that always face the viewer.
    /// Runs in LateUpdate (after the projectile has been aimed) and re-aims the listed
    /// children at the view every frame.
    /// </summary>
    public class V1ProjectileLook : MonoBehaviour
    {
        /// <summary>
        /// Each path is relative to this object. A path that finds nothing is skipped every frame.
        /// </summary>
        public string[] BillboardPaths = new string[0]; // sprite children to aim at the camera
        public string BlinkPath;     // fading muzzle flash (rocket)
        public float BlinkSpeed = 50f; // alpha per second
        public string SpinPath;      // child spun around its own forward axis
        public float SpinSpeed;      // degrees per second

        Transform[] _billboards;
        SpriteRenderer _blink;
        float _blinkAlpha, _fade;
        Transform _spin;

        void Awake()
        {
            _billboards = new Transform[BillboardPaths.Length];
            for (var i = 0; i < BillboardPaths.Length; i++)
                _billboards[i] = transform.Find(BillboardPaths[i]);
            // A null or empty path means no blink.
            var blink = string.IsNullOrEmpty(BlinkPath) ? null : transform.Find(BlinkPath);
            _blink = blink ? blink.GetComponent<SpriteRenderer>() : null;
            // The blink fades between zero and its authored alpha.
            if (_blink)
                _blinkAlpha = _blink.color.a;
            // A positive _fade lowers alpha and a negative one raises it, so the blink starts by
            // fading out.
            _fade = BlinkSpeed;
            _spin = string.IsNullOrEmpty(SpinPath) ? null : transform.Find(SpinPath);
        }

        // LateUpdate, so the projectile's own rotation for this frame is already final.
        void LateUpdate()
        {
            var view = V1Vfx.ViewTransform();
            if (view)
            {
                foreach (var billboard in _billboards)
                {
                    if (!billboard || !billboard.gameObject.activeInHierarchy)
                        continue;
                    // Forward points from the view toward the sprite, so the sprite's front faces
                    // the viewer. Its up follows the view's up, so it does not roll.
                    billboard.rotation = Quaternion.LookRotation(billboard.position - view.position, view.up);
                }
            }
            if (_spin && _spin.gameObject.activeInHierarchy)
                _spin.Rotate(0f, 0f, SpinSpeed * Time.deltaTime, Space.Self);
            if (_blink)
            {
                var color = _blink.color;
                // The alpha ping-pongs: it flips direction at the authored alpha and at zero. At
                // 50 per second, an alpha of 1 fades out in 0.02 s.
                if (color.a >= _blinkAlpha && _fade < 0f)
                    _fade = BlinkSpeed;
                else if (color.a <= 0f && _fade > 0f)
                    _fade = -BlinkSpeed;
                // The clamp keeps alpha within 0 and the authored alpha, even after a large frame
                // step.
                color.a = Mathf.Clamp(color.a - _fade * Time.deltaTime, 0f, _blinkAlpha);
                _blink.color = color;
            }
        }

        // Rocket: billboards its muzzle flash and freeze sprite, blinks the flash, spins the
        // freeze fan, tints the freeze effect with the variation color and hides the freeze
        // and explosion effects at start.
        public static void SetUpRocket(GameObject template, Color variationColor)
        {
            if (!template)
                return;
            var look = template.AddComponent<V1ProjectileLook>();
            look.BillboardPaths = new[] { "GameObject/muzzleflash", "FreezeEffect/Sprite" };
            look.BlinkPath = "GameObject/muzzleflash";
            look.SpinPath = "FreezeEffect/Sprite/New Sprite";
            look.SpinSpeed = 60f;
            var freeze = template.transform.Find("FreezeEffect");
            if (freeze)
            {
                // Tint every sprite of the effect, keeping each one's own alpha.
                foreach (var bit in freeze.GetComponentsInChildren<SpriteRenderer>(true))
                    bit.color = new Color(variationColor.r, variationColor.g, variationColor.b, bit.color.a);
                // Both effects are hidden on the template, so every spawned copy starts with them
                // hidden.
                freeze.gameObject.SetActive(false);
            }
            var explosion = template.transform.Find("LevelUpEffect");
            if (explosion)
                explosion.gameObject.SetActive(false);
        }

        // Cannonball: its ball sprite faces the camera.
        public static void SetUpCannonball(GameObject template)
        {
            if (!template)
                return;
            template.AddComponent<V1ProjectileLook>().BillboardPaths = new[] { "LookAtCamera" };
        }
    }
}
