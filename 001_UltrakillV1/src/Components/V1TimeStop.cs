using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The slam's freeze. Time.timeScale is static, so one component owns it: asking for a stop while one is
    /// running only extends it, the game gets back exactly the scale it began at, and nothing is left
    /// frozen if the component goes first.
    ///
    /// A game that is already paused or at scale 0 is left alone. <c>Available</c> puts the switch in one
    /// place.
    /// </summary>
    public class V1TimeStop : MonoBehaviour
    {
        /// <summary>
        /// Stop still works when this is false; callers are meant to check Available first.
        /// </summary>
        public const bool Enabled = false;
        public static bool Available => Enabled;

        private static V1TimeStop _instance;

        private float _restoreScale = 1f;
        private float _remaining;
        private bool _stopped;

        public static bool Active => _instance && _instance._stopped;

        /// <summary>Freezes time for <paramref name="length"/> seconds, or extends a stop already running.</summary>
        public static void Stop(float length)
        {
            if (length <= 0f)
            {
                return;
            }

            if (!_instance)
            {
                GameObject host = new GameObject("V1TimeStop");
                // The host survives scene loads so a freeze is never orphaned by a stage change.
                Object.DontDestroyOnLoad(host);
                _instance = host.AddComponent<V1TimeStop>();
            }

            _instance.Begin(length);
        }

        private void Begin(float length)
        {
            // Only the first stop records the scale; an extension must not save 0 as the scale to
            // return to.
            if (!_stopped)
            {
                // Already paused or at a standstill: there is nothing to take and nothing to give back.
                if (PauseManager.isPaused || Time.timeScale <= 0f)
                {
                    return;
                }

                _restoreScale = Time.timeScale;
                _stopped = true;
                Time.timeScale = 0f;
            }

            // Extending keeps the longer of the time left and the new request; it never shortens a
            // stop.
            _remaining = Mathf.Max(_remaining, length);
        }

        private void Update()
        {
            if (!_stopped)
            {
                return;
            }

            // Held back while the game is paused, so a pause costs nothing of the freeze.
            if (!PauseManager.isPaused)
            {
                // Unscaled time is used because scaled time stands still while the scale is 0.
                _remaining -= Time.unscaledDeltaTime;
            }

            // Leaving a run ends the freeze at once, even with time left.
            if (_remaining > 0f && Run.instance)
            {
                return;
            }

            Restore();
        }

        /// <summary>
        /// Returns the scale the stop began at. Held back while the game is paused during a run, so the
        /// pause is not undone.
        /// </summary>
        private void Restore()
        {
            if (PauseManager.isPaused && Run.instance)
            {
                return;
            }

            _stopped = false;
            _remaining = 0f;
            // Scale is returned only if still frozen, so a scale someone else set meanwhile is
            // kept.
            if (Time.timeScale <= 0f)
            {
                Time.timeScale = _restoreScale;
            }
        }

        private void OnDestroy()
        {
            // Only restored if this component still holds the freeze, so a stray destroy never
            // unfreezes a game it did not stop.
            if (_stopped && Time.timeScale <= 0f)
            {
                Time.timeScale = _restoreScale;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
