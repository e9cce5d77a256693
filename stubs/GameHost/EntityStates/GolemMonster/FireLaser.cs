// Stand-in for the game (RoR2, EntityStates.GolemMonster): the stone golem's laser shot; OnEnter runs its hook chain.
using UnityEngine;

namespace EntityStates.GolemMonster
{
    public class FireLaser : BaseState
    {
        public static float damageCoefficient = 5f;
        public static float blastRadius = 3f;
        public static float force = 200f;

        public Vector3 laserDirection;

        public override void OnEnter() => On.EntityStates.GolemMonster.FireLaser.ChainOnEnter(s => s.OrigOnEnter())(this);

        private void OrigOnEnter() => base.OnEnter();
    }
}
