// Stand-in for the game (RoR2.Items): the item behaviour that charges a strike while its body moves on the ground; FixedUpdate runs its On.* hook chain.
using UnityEngine;

namespace RoR2.Items
{
    public class JumpDamageStrikeBodyBehavior : MonoBehaviour
    {
        public CharacterBody body;
        public CharacterMotor motor;
        public bool isCharging;
        public Vector3 prevPosition;

        private void FixedUpdate() => On.RoR2.Items.JumpDamageStrikeBodyBehavior.ChainFixedUpdate(s => s.OrigFixedUpdate())(this);

        private void OrigFixedUpdate()
        {
            if (body) prevPosition = body.transform.position;
        }

        public void UpdateCharge(int buffCount) { }
        public void UpdateDisplayInstances(bool show) { }
    }
}
