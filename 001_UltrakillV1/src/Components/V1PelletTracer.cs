using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    // Cosmetic pellet effect: spawns a copy of the template at the effect's start point and flies it to the
    // effect's origin (the hit point), then hides it and destroys itself once its trails have faded.
    public class V1PelletTracer : MonoBehaviour
    {
        public GameObject Template;
        public float Speed = 150f;
        private float _trailTime = 0.1f;

        // The start point is snapped to the local first-person muzzle when it lies within this distance.
        private const float LocalMuzzleSnapDistance = 3f;

        private Transform _pellet;
        private Vector3 _end;
        private bool _arrived;

        private void Start()
        {
            var effect = GetComponent<EffectComponent>();
            if (!Template || effect == null || effect.effectData == null)
            {
                Destroy(gameObject);
                return;
            }
            _end = effect.effectData.origin;

            var start = effect.effectData.start;
            var localMuzzle = V1ViewmodelController.LocalMuzzle;
            // Compared squared, 9 units, to avoid a square root; only the local player's own shots
            // land this close to the viewmodel muzzle.
            if (localMuzzle && (localMuzzle.position - start).sqrMagnitude < LocalMuzzleSnapDistance * LocalMuzzleSnapDistance)
                start = localMuzzle.position;

            var direction = _end - start;
            // Zero-length direction would make LookRotation degenerate, so a shot landing on its
            // own start point spawns unrotated.
            var pellet = Object.Instantiate(Template, start,
                direction.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(direction) : Quaternion.identity);
            // Parented with world position kept, so destroying this effect object also removes the
            // pellet and its trails.
            pellet.transform.SetParent(transform, true);
            pellet.SetActive(true);
            _pellet = pellet.transform;

            // Clear each TrailRenderer so it starts at the muzzle, and destroy only after the longest trail has faded.
            foreach (var strand in pellet.GetComponentsInChildren<TrailRenderer>(true))
            {
                strand.Clear();
                // _trailTime starts at 0.1, so with trails of 0.05 and 0.3 seconds the delay
                // becomes 0.3.
                _trailTime = Mathf.Max(_trailTime, strand.time);
            }
        }

        private void Update()
        {
            if (!_pellet || _arrived) return;

            _pellet.position = Vector3.MoveTowards(_pellet.position, _end, Speed * Time.deltaTime);
            // MoveTowards never overshoots, so at 150 units per second a 30 unit shot arrives
            // after about 0.2 seconds.
            if ((_pellet.position - _end).sqrMagnitude > 0.0001f) return;

            // At the hit point: hide everything but the trails and let them fade before destroying.
            _arrived = true;
            foreach (var renderer in _pellet.GetComponentsInChildren<Renderer>(true))
                if (renderer is not TrailRenderer) renderer.enabled = false;
            foreach (var light in _pellet.GetComponentsInChildren<Light>(true)) light.enabled = false;
            // The extra 0.05 seconds lets the last trail segment finish fading before the object
            // goes.
            Destroy(gameObject, _trailTime + 0.05f);
        }
    }
}
