using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Pins the local player's tracer origin to the viewmodel's muzzle, so the line reads from the barrel
    /// rather than from the centre of the screen.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class V1TracerMuzzleSnap : MonoBehaviour
    {
        private void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            EffectData data = effect ? effect.effectData : null;
            Transform muzzle = V1ViewmodelController.LocalMuzzle;
            // Only tracers fired by the local body move; other players' tracers keep their own
            // origin.
            if (data == null || !muzzle || !data.rootObject || data.rootObject != V1ViewmodelController.LocalBody)
            {
                return;
            }

            data.start = muzzle.position;

            // The start is set explicitly, so no networked object should move it elsewhere.
            data.SetNetworkedObjectReference(null);
        }
    }
}
