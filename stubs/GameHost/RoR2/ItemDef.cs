// Stand-in for the game (RoR2): ItemDef and BuffDef, numbered in their catalogs as they are created.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public ItemTier deprecatedTier;
        public GameObject pickupModelPrefab;

        /// <summary>
        /// Indices follow creation order here, while the game assigns them when its catalog is
        /// built from content packs.
        /// </summary>
        private void Awake() => itemIndex = ItemCatalog.Add(this);
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;

        private void Awake() => buffIndex = BuffCatalog.Add(this);
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> Defs = new List<ItemDef>();

        internal static ItemIndex Add(ItemDef def)
        {
            Defs.Add(def);
            return (ItemIndex)(Defs.Count - 1);
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < Defs.Count ? Defs[(int)itemIndex] : null;
    }

    public static class BuffCatalog
    {
        private static int _count;

        internal static BuffIndex Add(BuffDef def) => (BuffIndex)_count++;
    }
}
