// Stand-in for the game (RoR2): RagdollController lists a model's ragdoll bones; BeginRagdoll runs its On.* hook chain.
using UnityEngine;

namespace RoR2
{
    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];

        public void BeginRagdoll(Vector3 force) => On.RoR2.RagdollController.ChainBeginRagdoll((s, f) => { })(this, force);
    }
}
