using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The bundled core model on the Core Eject ghost: it tumbles end over end as it flies, so the
    /// core reads as thrown rather than fired. The recoloured vanilla ghost goes without it.
    /// </summary>
    public class V1CoreGhost : MonoBehaviour
    {
        public const float SpinSpeed = 720f; // degrees per second

        private float _angle;

        // LateUpdate, after the ghost controller has set this frame's pose from the projectile.
        private void LateUpdate()
        {
            _angle = (_angle + SpinSpeed * Time.deltaTime) % 360f;
            transform.rotation *= Quaternion.AngleAxis(_angle, Vector3.right);
        }
    }
}
