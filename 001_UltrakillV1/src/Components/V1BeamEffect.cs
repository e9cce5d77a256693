using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Hitscan beam visual. Either a template beam prefab, or two line layers: a wide glow line and a
    /// thin white core that both narrow and fade out over Duration. Lightning breaks the line into
    /// zig-zag points that are rebuilt every frame.
    /// </summary>
    public class V1BeamEffect : MonoBehaviour
    {
        private const float LightningSegmentLength = 1.5f;
        /// <summary>
        /// Muzzle distances under 3 m from the effect's start count as the local gun.
        /// </summary>
        private const float LocalMuzzleSnapDistance = 3f;

        public Color Color = Color.white;
        public float Width = 0.2f;
        public float Duration = 0.2f;
        public bool Lightning;
        public float ImpactFlashSize = 0.5f;

        /// <summary>
        /// When the local viewmodel's muzzle is close to the effect's start, the beam starts at the
        /// muzzle instead, so it leaves the gun the player sees.
        /// </summary>
        public bool SnapToLocalMuzzle = true;

        /// <summary>
        /// Optional beam prefab; its line renderers are stretched from start to end and it is driven
        /// for Duration.
        /// </summary>
        public GameObject Template;
        private LineRenderer _glow;
        private LineRenderer _core;
        private Vector3 _start;
        private Vector3 _end;
        private float _age;

        private void Start()
        {
            var effect = GetComponent<RoR2.EffectComponent>();
            if (effect == null || effect.effectData == null)
            {
                // Without effect data there are no endpoints, so the effect removes itself.
                Destroy(gameObject);
                return;
            }
            _end = effect.effectData.origin;
            _start = effect.effectData.start;

            var muzzle = V1ViewmodelController.LocalMuzzle;
            // Compared squared to avoid a square root: 3 m becomes 9.
            bool fromLocalGun = SnapToLocalMuzzle && muzzle && (muzzle.position - _start).sqrMagnitude < LocalMuzzleSnapDistance * LocalMuzzleSnapDistance;
            if (fromLocalGun)
            {
                _start = muzzle.position;
            }

            if (Template)
            {
                SpawnUltrakillBeam(fromLocalGun);
                return;
            }

            _glow = V1Vfx.CreateLine(gameObject, Color, Width);
            _core = V1Vfx.CreateLine(gameObject, Color.white, Width * 0.35f);
            BuildPoints();

            if (ImpactFlashSize > 0f)
            {
                V1Vfx.SpawnFlash(_end, Color, ImpactFlashSize, Duration * 0.8f);
            }
        }

        // Instantiates the template beam from start to end and hands it to V1UkFxDriver for Duration.
        private void SpawnUltrakillBeam(bool fromLocalGun)
        {
            // The beam points from start to end, and the line renderers are then pinned to both
            // ends in world space.
            GameObject streak = Object.Instantiate(Template, _start, Quaternion.LookRotation(_end - _start));
            streak.transform.SetParent(transform, true);
            foreach (LineRenderer line in streak.GetComponentsInChildren<LineRenderer>(true))
            {
                line.useWorldSpace = true;
                line.positionCount = 2;
                line.SetPosition(0, _start);
                line.SetPosition(1, _end);
            }

            // from the local gun, the template's sprites are scaled up
            if (fromLocalGun)
            {
                foreach (SpriteRenderer burst in streak.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    // Dividing by 0.52 scales each sprite up about 1.92 times.
                    burst.transform.localScale /= 0.52f;
                }
            }
            streak.AddComponent<V1UkFxDriver>().Duration = Duration;

            if (ImpactFlashSize > 0f)
            {
                V1Vfx.SpawnFlash(_end, Color.white, ImpactFlashSize * 0.6f, Duration * 0.6f);
            }
        }

        private void BuildPoints()
        {
            int count = 2;
            if (Lightning)
            {
                // One point per 1.5 m plus the end, between 2 and 64: a 10 m beam gets ceil(6.67)
                // + 1 = 8 points.
                count = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(_start, _end) / LightningSegmentLength) + 1, 2, 64);
            }
            Vector3 dir = (_end - _start).normalized;
            Vector3 side = Vector3.Cross(dir, Vector3.up);
            // A beam near vertical gives an almost zero cross with up, so the right axis gives the
            // side direction.
            if (side.sqrMagnitude < 0.01f)
            {
                side = Vector3.Cross(dir, Vector3.right);
            }
            side.Normalize();
            Vector3 up = Vector3.Cross(side, dir);

            _glow.positionCount = count;
            _core.positionCount = count;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)(count - 1);
                Vector3 point = Vector3.Lerp(_start, _end, t);
                // The endpoints stay fixed so the bolt still joins start and end.
                if (Lightning && i > 0 && i < count - 1)
                {
                    // Each inner point is jittered up to Width * 1.5 on both side axes.
                    point += (side * Random.Range(-1f, 1f) + up * Random.Range(-1f, 1f)) * Width * 1.5f;
                }
                _glow.SetPosition(i, point);
                _core.SetPosition(i, point);
            }
        }

        private void Update()
        {
            // Template beams build no lines and are driven by V1UkFxDriver, so there is nothing to
            // do here.
            if (!_glow)
            {
                return;
            }

            _age += Time.deltaTime;
            float k = Mathf.Clamp01(_age / Duration);

            // Width falls off quadratically while alpha falls linearly: at half Duration the width
            // is 75% and alpha 50%.
            float widthFactor = 1f - k * k;
            _glow.widthMultiplier = Width * widthFactor;
            _core.widthMultiplier = Width * 0.35f * widthFactor;
            _glow.startColor = _glow.endColor = new Color(Color.r, Color.g, Color.b, 1f - k);
            _core.startColor = _core.endColor = new Color(1f, 1f, 1f, 1f - k);

            if (Lightning)
            {
                BuildPoints();
            }

            // The lines are hidden at the end but the object is not destroyed here.
            if (k >= 1f)
            {
                _glow.enabled = false;
                _core.enabled = false;
            }
        }
    }
}
