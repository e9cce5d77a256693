// Stand-in for the game (RoR2): DamageInfo and DamageReport carry one hit; DamageType/DamageTypeCombo/DamageSource tag it.
using System;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, Stun1s = 32, IgniteOnHit = 128, FallDamage = 131072
    }

    [Flags]
    public enum DamageTypeExtended : ulong { Generic = 0 }

    [Flags]
    public enum DamageSource : byte { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }

    public enum DamageColorIndex : byte { Default }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo(type, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static implicit operator DamageTypeCombo(DamageSource source) => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, source);
    }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject inflictor;
        public GameObject attacker;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public bool canRejectForce = true;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly CharacterBody attackerBody;
        public readonly GameObject attacker;
        public readonly float damageDealt;
        public readonly float combinedHealthBeforeDamage;
        public readonly bool isFallDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            isFallDamage = (damageInfo.damageType.damageType & DamageType.FallDamage) != 0;
        }
    }
}
