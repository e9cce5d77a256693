/*
 * Reserves seven modded damage types through R2API's DamageAPI and keeps them in static fields.
 * Two extension methods tag a BulletAttack or BlastAttack with one of those types and return the
 * same attack, so tagging can sit in the middle of a call chain.
 */
using R2API;
using RoR2;

namespace UltrakillV1.Modules
{
    /// <summary>
    /// Modded damage types reserved at startup, with helpers that attach them to attacks.
    /// </summary>
    public static class ModDamageTypes
    {
        public static DamageAPI.ModdedDamageType BloodSiphonDamageType;
        public static DamageAPI.ModdedDamageType ParryReflectDamageType;
        public static DamageAPI.ModdedDamageType CoinRicochetDamageType;
        public static DamageAPI.ModdedDamageType ProjectileBoostDamageType;
        public static DamageAPI.ModdedDamageType ShotgunBloodDamageType;
        public static DamageAPI.ModdedDamageType NailBloodDamageType;
        public static DamageAPI.ModdedDamageType NoHardDamageType;

        /// <summary>
        /// The fields hold their default value until this runs, so it must be called before any
        /// WithDamageType call or any damage check that reads them.
        /// </summary>
        public static void Init()
        {
            BloodSiphonDamageType = DamageAPI.ReserveDamageType();
            ParryReflectDamageType = DamageAPI.ReserveDamageType();
            CoinRicochetDamageType = DamageAPI.ReserveDamageType();
            ProjectileBoostDamageType = DamageAPI.ReserveDamageType();
            ShotgunBloodDamageType = DamageAPI.ReserveDamageType();
            NailBloodDamageType = DamageAPI.ReserveDamageType();
            NoHardDamageType = DamageAPI.ReserveDamageType();
        }

        /// <summary>
        /// Adds the type to the attack itself and returns that same instance, so a shot can be
        /// built, tagged and fired in one expression, such as
        /// attack.WithDamageType(ShotgunBloodDamageType).Fire().
        /// </summary>
        public static BulletAttack WithDamageType(this BulletAttack attack, DamageAPI.ModdedDamageType type)
        {
            DamageAPI.AddModdedDamageType(attack, type);
            return attack;
        }

        public static BlastAttack WithDamageType(this BlastAttack attack, DamageAPI.ModdedDamageType type)
        {
            DamageAPI.AddModdedDamageType(attack, type);
            return attack;
        }
    }
}
