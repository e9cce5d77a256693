// Stand-in for R2API's ItemAPI (R2API.Items): keeps the items the plug-in adds.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class ItemAPI
    {
        internal static readonly List<CustomItem> Added = new List<CustomItem>();

        public static bool Add(CustomItem item)
        {
            Added.Add(item);
            return true;
        }
    }

    public class CustomItem
    {
        public ItemDef ItemDef;
        public ItemDisplayRuleDict ItemDisplayRules;

        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public class ItemDisplayRuleDict
    {
        /// <summary>
        /// Discards the rules given; R2API keeps them as the item's default display rules.
        /// </summary>
        public ItemDisplayRuleDict(params object[] defaultRules) { }
    }
}
