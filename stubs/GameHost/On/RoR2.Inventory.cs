// Stand-in for the hook events (MonoMod HookGen On.RoR2.Inventory): GiveItem(ItemIndex, int) runs its chain.
namespace On.RoR2
{
    public static class Inventory
    {
        public delegate void orig_GiveItem_ItemIndex_int(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        public delegate void hook_GiveItem_ItemIndex_int(orig_GiveItem_ItemIndex_int orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
        public static event hook_GiveItem_ItemIndex_int GiveItem_ItemIndex_int;
        /// <summary>
        /// HookGen has no such member; in this stub, hooks run only through this fold.
        /// </summary>
        internal static orig_GiveItem_ItemIndex_int ChainGiveItem(orig_GiveItem_ItemIndex_int body) => HookChain.Fold(GiveItem_ItemIndex_int, body, (h, o) => (s, i, c) => h(o, s, i, c));
    }
}
