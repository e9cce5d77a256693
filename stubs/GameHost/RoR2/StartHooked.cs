// Stand-in for the game (RoR2): short-lived visuals (experience orbs, temporary visual effects, orb effects) whose Start runs its On.* hook chain.
using UnityEngine;

namespace RoR2
{
    public class ExperienceOrbBehavior : MonoBehaviour
    {
        private void Start() => On.RoR2.ExperienceOrbBehavior.ChainStart(s => { })(this);
    }

    public class TemporaryVisualEffect : MonoBehaviour
    {
        private void Start() => On.RoR2.TemporaryVisualEffect.ChainStart(s => { })(this);
    }
}

namespace RoR2.Orbs
{
    public class OrbEffect : MonoBehaviour
    {
        private void Start() => On.RoR2.Orbs.OrbEffect.ChainStart(s => { })(this);
    }
}
