// Stand-in for the game (RoR2): pickups of items, their catalog and droplets.
using UnityEngine;

namespace RoR2
{
    public struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;

        public PickupIndex(int value) { this.value = value; }

        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override bool Equals(object obj) => obj is PickupIndex other && other.value == value;
        public override int GetHashCode() => value;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
    }

    public static class PickupCatalog
    {
        // Item pickups are numbered as their items are.
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) =>
            ItemCatalog.GetItemDef(itemIndex) ? new PickupIndex((int)itemIndex) : PickupIndex.none;

        /// <summary>
        /// Only items resolve here, and any other index gives null, while the game's catalog also
        /// holds equipment and other kinds of pickup.
        /// </summary>
        public static PickupDef GetPickupDef(PickupIndex pickupIndex)
        {
            ItemDef item = ItemCatalog.GetItemDef((ItemIndex)pickupIndex.value);
            return item ? new PickupDef { pickupIndex = pickupIndex, itemIndex = item.itemIndex, nameToken = item.nameToken } : null;
        }
    }

    public class PickupDisplayModelInfo : MonoBehaviour
    {
        public CharacterModel.RendererInfo[] rendererInfos;
    }

    public class PickupDropletController : MonoBehaviour
    {
        public PickupIndex pickupIndex;
        public Vector3 velocity;

        /// <summary>
        /// This droplet only stores its pickup and velocity and never moves or becomes a pickup,
        /// while the game's droplet is a flying networked object that lands as one.
        /// </summary>
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            var droplet = new GameObject("PickupDroplet");
            droplet.transform.position = position;
            PickupDropletController controller = droplet.AddComponent<PickupDropletController>();
            controller.pickupIndex = pickupIndex;
            controller.velocity = velocity;
        }
    }
}
