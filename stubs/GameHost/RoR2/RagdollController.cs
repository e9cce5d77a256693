// Stand-in for the game (RoR2): RagdollController lists a model's ragdoll bones.
using UnityEngine;

namespace RoR2
{
    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }
}
