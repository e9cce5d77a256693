// TEMPORARY (issue 5): signature-only shells of the classes that issue 6 writes, so that the plug-in
// compiles meanwhile. They do nothing. Delete this file (and the "partial" on ModItems) when issue 6 lands.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    public static class V1CameraShake
    {
        public static void Init() { }
        public static void Shake(GameObject body, float amount) { }
    }

    public class V1BloodAbsorption : MonoBehaviour
    {
        public void ProcessBloodHeal(DamageReport report) { }
    }

    public class V1CoinCharges : MonoBehaviour
    {
        public float Charges => 0f;
        public int MaxCoins => 0;
        public float RechargeProgress => 0f;
        public bool TryConsume() => false;
    }

    public class V1CoreEject : V1Explosive
    {
        public override bool Targetable => false;
        public override void Detonate(GameObject attacker, Hit hit) { }
        public void Detonate(bool super, GameObject attacker) { }
    }

    public class V1CoreGhost : MonoBehaviour
    {
    }

    public class V1Cannonball : MonoBehaviour
    {
        public static readonly List<V1Cannonball> Owned = new List<V1Cannonball>();
        public GameObject Owner;
        public static void Spawn(GameObject owner, Vector3 position, Vector3 velocity, bool crit) { }
        public bool InPunchReach(Vector3 point, float radius) => false;
        public void Punch(Ray aimRay) { }
    }
}

namespace UltrakillV1.Modules
{
    public static partial class ModItems
    {
        public static void Init() { }
    }
}
