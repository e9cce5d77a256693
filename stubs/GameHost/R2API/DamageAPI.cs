// Stand-in for R2API's DamageAPI (R2API.DamageType): reserves distinct modded damage types and keeps those added to each attack.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int _reserved;
        private static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> Added =
            new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();

        // Values start at 1, so a field left at its default is never a reserved type.
        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)(++_reserved);

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) => Add(damageInfo, type);
        public static void AddModdedDamageType(this BulletAttack bulletAttack, ModdedDamageType type) => Add(bulletAttack, type);
        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType type) => Add(blastAttack, type);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType type) =>
            Added.TryGetValue(damageInfo, out HashSet<ModdedDamageType> types) && types.Contains(type);

        private static void Add(object attack, ModdedDamageType type) => Added.GetOrCreateValue(attack).Add(type);
    }
}
