// Stand-in for the game (RoR2): Inventory counts items; GiveItem(ItemIndex, int) runs its On.* hook chain and tells the master's body.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace RoR2
{
    public class Inventory : NetworkBehaviour
    {
        private readonly Dictionary<ItemIndex, int> _items = new Dictionary<ItemIndex, int>();

        public int GetItemCountPermanent(ItemIndex itemIndex) => _items.TryGetValue(itemIndex, out int count) ? count : 0;
        public int GetItemCountPermanent(ItemDef itemDef) => itemDef ? GetItemCountPermanent(itemDef.itemIndex) : 0;
        public int GetItemCountEffective(ItemDef itemDef) => GetItemCountPermanent(itemDef);
        public void GiveItem(ItemIndex itemIndex, int count = 1) => On.RoR2.Inventory.ChainGiveItem((s, i, c) => s.OrigGiveItem(i, c))(this, itemIndex, count);

        /// <summary>
        /// This stub has no server check, while the game gives items only on the server and tells
        /// the body through its onInventoryChanged event.
        /// </summary>
        private void OrigGiveItem(ItemIndex itemIndex, int count)
        {
            if (itemIndex == ItemIndex.None || count <= 0) return;
            _items[itemIndex] = GetItemCountPermanent(itemIndex) + count;
            CharacterBody body = GetComponent<CharacterMaster>() is CharacterMaster master && master ? master.GetBody() : null;
            if (body) body.OnInventoryChanged();
        }
    }
}
