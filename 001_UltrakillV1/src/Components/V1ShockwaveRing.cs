using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    // An expanding ring drawn with a LineRenderer in the local XY plane. Over Duration the
    // radius eases out from 0.15 of the maximum to the maximum while the line thins and
    // fades. The line is hidden once Duration is over.
    public class V1ShockwaveRing : MonoBehaviour
    {
        public Color Color = new Color(1f, 0.8f, 0.2f);
        public float Duration = 0.45f;
        public int Segments = 64;
        public float StartWidth = 1.4f;
        public float EndWidth = 0.1f;

        LineRenderer _line;
        float _radius = 10f; // max radius, taken from the effect's scale when present
        float _age;

        private void Start()
        {
            var comp = GetComponent<EffectComponent>();
            if (comp && comp.effectData != null)
            {
                // The effect's scale sets the maximum radius, floored at 1.
                _radius = Mathf.Max(1f, comp.effectData.scale);
            }

            _line = GetComponentInChildren<LineRenderer>();
            if (_line)
            {
                _line.positionCount = Segments;
            }

            UpdateRing();
        }

        private void Update()
        {
            _age += Time.deltaTime;
            UpdateRing();
        }

        private void UpdateRing()
        {
            if (!_line)
            {
                return;
            }

            var t = Mathf.Clamp01(_age / Duration);
            // At t = 0.5 the ease is 0.75, so the radius is 0.15 + 0.85 × 0.75 ≈ 0.79 of the
            // maximum.
            var expand = 1f - (1f - t) * (1f - t); // quick out, gentle settle
            var r = Mathf.Lerp(0.15f, 1f, expand) * _radius;
            var points = Segments;

            for (var i = 0; i < points; i++)
            {
                var a = i * Mathf.PI * 2f / points;
                _line.SetPosition(i, new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f));
            }

            _line.widthMultiplier = Mathf.Lerp(StartWidth, EndWidth, t);
            // Alpha falls linearly to zero over Duration, alongside the width.
            var col = new Color(Color.r, Color.g, Color.b, 1f - t);
            _line.startColor = col;
            _line.endColor = col;
            // From t = 1 on the line stays hidden, though Update keeps running.
            _line.enabled = t < 1f;
        }
    }
}
