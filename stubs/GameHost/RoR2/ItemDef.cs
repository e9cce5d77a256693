// Stand-in for the game (RoR2): ItemDef and BuffDef, numbered in their catalogs as they are created.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }
    public enum ItemTag { Any, Damage, Healing, Utility, WorldUnique, AIBlacklist, CannotCopy, CannotSteal, CannotDuplicate }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public Sprite pickupIcon;
        public GameObject pickupModelPrefab;
        public bool hidden;
        public bool canRemove = true;
        public ItemTier deprecatedTier = ItemTier.NoTier;
        public ItemTag[] tags = new ItemTag[0];

        public ItemTier tier
        {
            get => deprecatedTier;
            set => deprecatedTier = value;
        }

        private void Awake() => itemIndex = ItemCatalog.Add(this);
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;

        private void Awake() => buffIndex = BuffCatalog.Add(this);
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> Defs = new List<ItemDef>();
        public static int itemCount => Defs.Count;

        internal static ItemIndex Add(ItemDef def)
        {
            Defs.Add(def);
            return (ItemIndex)(Defs.Count - 1);
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < Defs.Count ? Defs[(int)itemIndex] : null;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> Defs = new List<BuffDef>();

        internal static BuffIndex Add(BuffDef def)
        {
            Defs.Add(def);
            return (BuffIndex)(Defs.Count - 1);
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < Defs.Count ? Defs[(int)buffIndex] : null;
    }
}
