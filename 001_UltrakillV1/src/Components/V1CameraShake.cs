using System.Collections.Generic;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// ULTRAKILL's camera shake: a shake added to a V1 body jolts the scene camera that follows
    /// that body by a random offset, which fades out. The offset is applied before the camera
    /// culls and taken back after it renders, so the camera rig never sees it.
    /// </summary>
    public static class V1CameraShake
    {
        // A shake of 1 moves the view up to 0.1 units and fades out at 3 per second, so the 0.75
        // of a rocket shot lasts 0.25 s.
        public const float OffsetPerAmount = 0.1f;
        public const float FadePerSecond = 3f;

        // Amount and the time it was set, per body.
        private static readonly Dictionary<GameObject, (float Amount, float Since)> Shakes =
            new Dictionary<GameObject, (float, float)>();
        private static readonly List<(Transform Camera, Vector3 Offset)> Applied = new List<(Transform, Vector3)>();

        public static void Init()
        {
            RoR2.SceneCamera.onSceneCameraPreCull += OnPreCull;
            RoR2.SceneCamera.onSceneCameraPostRender += OnPostRender;
        }

        // Shakes add up; what is left of an earlier one keeps fading with the new one.
        public static void Shake(GameObject body, float amount)
        {
            if (!body || amount <= 0f)
                return;
            Shakes[body] = (Current(body) + amount, Time.time);
        }

        private static float Current(GameObject body)
        {
            return Shakes.TryGetValue(body, out var shake)
                ? Mathf.Max(0f, shake.Amount - (Time.time - shake.Since) * FadePerSecond)
                : 0f;
        }

        private static void OnPreCull(RoR2.SceneCamera sceneCamera)
        {
            RoR2.CameraRigController rig = sceneCamera ? sceneCamera.cameraRigController : null;
            GameObject body = rig ? rig.target : null;
            if (!body || !Shakes.ContainsKey(body))
                return;

            float amount = Current(body);
            // A faded shake is dropped, so destroyed bodies don't stay in the table.
            if (amount <= 0f)
            {
                Shakes.Remove(body);
                return;
            }
            Vector3 offset = Random.insideUnitSphere * (amount * OffsetPerAmount);
            sceneCamera.transform.position += offset;
            Applied.Add((sceneCamera.transform, offset));
        }

        private static void OnPostRender(RoR2.SceneCamera sceneCamera)
        {
            foreach (var applied in Applied)
                if (applied.Camera)
                    applied.Camera.position -= applied.Offset;
            Applied.Clear();
        }
    }
}
