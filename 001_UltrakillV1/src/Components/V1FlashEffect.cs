/*
 * Draws a short star flash: three camera-facing lines and a point light that swell, then fade.
 * Setup creates the parts, and each LateUpdate ages the flash and redraws it until the duration
 * runs out, when it destroys its own object. The lines follow an optional transform and are laid
 * out on the current view's right and up axes, so they face the viewer.
 */
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    public class V1FlashEffect : MonoBehaviour
    {
        private const int Rays = 3;
        private readonly LineRenderer[] _rays = new LineRenderer[Rays];
        private UnityEngine.Light _light;
        private Transform _follow;

        private Color _color;
        private float _size;
        private float _duration;
        private float _age;
        private float _spin;

        public void Setup(Color color, float size, float duration, Transform follow)
        {
            _color = color;
            _size = size;
            // The floor keeps _age / _duration from dividing by zero.
            _duration = Mathf.Max(0.01f, duration);
            _follow = follow;
            // A random start angle, so successive flashes are not drawn identically.
            _spin = Random.Range(0f, 180f);

            for (int i = 0; i < Rays; i++)
            {
                _rays[i] = V1Vfx.CreateLine(gameObject, color, size * 0.25f, true);
                _rays[i].positionCount = 2;
            }

            _light = gameObject.AddComponent<UnityEngine.Light>();
            _light.type = UnityEngine.LightType.Point;
            _light.color = color;
            _light.range = size * 6f;
            _light.intensity = 3f;

            UpdateShape();
        }

        private void LateUpdate()
        {
            _age += Time.deltaTime;
            // The object destroys itself, so nothing else needs to clean it up.
            if (_age >= _duration)
            {
                Object.Destroy(gameObject);
                return;
            }
            UpdateShape();
        }

        private void UpdateShape()
        {
            if (_follow)
                transform.position = _follow.position;

            Transform view = V1Vfx.ViewTransform();
            Vector3 right = view ? view.right : Vector3.right;
            Vector3 up = view ? view.up : Vector3.up;

            float t = _age / _duration;
            // The scale grows from 0.6 to 1.2 over the first quarter of the life, then shrinks to
            // 0. At t = 0.5 it is Lerp(1.2, 0, 1/3) = 0.8.
            float pop = t < 0.25f ? Mathf.Lerp(0.6f, 1.2f, t / 0.25f) : Mathf.Lerp(1.2f, 0f, (t - 0.25f) / 0.75f);
            float radius = _size * pop;
            Color c = new Color(_color.r, _color.g, _color.b, 1f - t);

            for (int i = 0; i < Rays; i++)
            {
                // The three rays are 60° apart, and the first is 1.4 times longer than the others.
                float angle = (_spin + i * 180f / Rays) * Mathf.Deg2Rad;
                Vector3 axis = (right * Mathf.Cos(angle) + up * Mathf.Sin(angle)) * radius * (i == 0 ? 1.4f : 1f);
                _rays[i].SetPosition(0, transform.position - axis);
                _rays[i].SetPosition(1, transform.position + axis);
                _rays[i].startColor = _rays[i].endColor = c;
                _rays[i].widthMultiplier = _size * 0.25f * pop;
            }

            if (_light)
                _light.intensity = 3f * (1f - t);
        }
    }
}
