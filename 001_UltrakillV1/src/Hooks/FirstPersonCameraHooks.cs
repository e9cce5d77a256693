/*
 * Keeps this survivor's camera in first person by intercepting aim-type requests on its camera
 * target params while it is alive.
 */
using RoR2;
using RoR2.CameraModes;
using UltrakillV1.Components;
using UnityEngine;

namespace UltrakillV1.Hooks;

public static class FirstPersonCameraHooks
{
    public static void Init()
    {
        On.RoR2.CameraTargetParams.RequestAimType += CameraTargetParams_RequestAimType;
    }

    // While this survivor is alive, requests for any aim type other than
    // first-person are not applied.
    private static CameraTargetParams.AimRequest CameraTargetParams_RequestAimType(On.RoR2.CameraTargetParams.orig_RequestAimType orig, CameraTargetParams self, CameraTargetParams.AimType aimType)
    {
        // A first-person request, or any request for another body, still goes through `orig`.
        if (aimType != CameraTargetParams.AimType.FirstPerson && self && self.GetComponent<V1MovementController>())
        {
            var health = self.GetComponent<HealthComponent>();
            // A missing health component counts as alive. After death, requests reach `orig`, so
            // the camera can leave first person.
            if (!health || health.alive)
            {
                return new CameraTargetParams.AimRequest(aimType, null);
            }
        }
        return orig(self, aimType);
    }
}
