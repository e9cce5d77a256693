// Stand-in for R2API's ContentAddition (R2API.ContentManagement): keeps the content the plug-in adds.
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        internal static readonly List<object> Added = new List<object>();

        /// <summary>
        /// Adds with no checks, duplicates included, whereas R2API rejects content that is already
        /// added or lacks the component it needs.
        /// </summary>
        public static void AddBody(GameObject bodyPrefab) => Added.Add(bodyPrefab);
        public static void AddProjectile(GameObject projectilePrefab) => Added.Add(projectilePrefab);
        public static void AddEffect(GameObject effectPrefab) => Added.Add(effectPrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => Added.Add(survivorDef);
        public static void AddSkillDef(SkillDef skillDef) => Added.Add(skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => Added.Add(skillFamily);
        public static void AddBuffDef(BuffDef buffDef) => Added.Add(buffDef);

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !Added.Contains(typeof(T));
            if (wasAdded) Added.Add(typeof(T));
            return new SerializableEntityStateType(typeof(T));
        }
    }
}
