// Stand-in for the game (RoR2): the game's own items and buffs that the plug-in reads, created once as catalog entries.
using UnityEngine;

namespace RoR2
{
    internal static class ContentDefs
    {
        internal static ItemDef Item(string name)
        {
            // Only the name is set here, while the game's item defs also carry tokens, a tier and
            // a pickup model.
            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = name;
            return def;
        }

        internal static BuffDef Buff(string name)
        {
            BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
            def.name = name;
            return def;
        }
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef JumpBoost = ContentDefs.Item("JumpBoost");
            public static readonly ItemDef UtilitySkillMagazine = ContentDefs.Item("UtilitySkillMagazine");
        }
    }

    public static class DLC1Content
    {
        public static class Items
        {
            public static readonly ItemDef MoreMissile = ContentDefs.Item("MoreMissile");
        }
    }

    public static class DLC3Content
    {
        public static class Buffs
        {
            public static readonly BuffDef JumpDamageStrikeCharge = ContentDefs.Buff("JumpDamageStrikeCharge");
        }
    }

    public static class JunkContent
    {
        public static class Buffs
        {
            public static readonly BuffDef IgnoreFallDamage = ContentDefs.Buff("IgnoreFallDamage");
        }
    }
}
