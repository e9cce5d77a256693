// Stand-in for the game (RoR2): CharacterMaster owns an inventory, money and the body it has spawned; PlayerCharacterMasterController marks a player's.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public GameObject bodyInstanceObject;
        public uint money;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> Instances = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = new ReadOnlyCollection<PlayerCharacterMasterController>(Instances);

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void OnEnable() => Instances.Add(this);
        private void OnDisable() => Instances.Remove(this);
    }
}
