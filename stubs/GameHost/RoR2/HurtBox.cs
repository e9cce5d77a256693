// Stand-in for the game (RoR2): HurtBox and HurtBoxGroup, the hit targets of a body, pointing at its HealthComponent.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        private static readonly List<HurtBox> IgnoreFriendlies = new List<HurtBox>();
        public static readonly ReadOnlyCollection<HurtBox> readOnlyIgnoreFriendliesList = new ReadOnlyCollection<HurtBox>(IgnoreFriendlies);

        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public bool isSniperTarget;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int hurtBoxesDeactivatorCounter;
    }
}
