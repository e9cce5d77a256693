using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Marks the bundled core model on the Core Eject ghost, so a ghost that is loaded again is
    /// recognised as already set up. The recoloured vanilla ghost goes without it.
    /// </summary>
    public class V1CoreGhost : MonoBehaviour
    {
    }
}
