// Stand-in for the game (RoR2): GenericSkill is a skill slot holding its family's skill (or an override), its stock and its recharge.
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Contextual }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public SkillFamily _skillFamily;
        public string skillName;

        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public int bonusStockFromBody;
        public int stock;
        public float rechargeStopwatch;

        private readonly List<SkillOverride> _overrides = new List<SkillOverride>();

        public SkillDef baseSkill => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef skillDef
        {
            get
            {
                SkillOverride? best = null;
                foreach (SkillOverride o in _overrides)
                    if (best == null || o.priority >= best.Value.priority) best = o;
                return best?.skillDef ?? baseSkill;
            }
        }

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
        public int maxStock => (skillDef ? skillDef.baseMaxStock : 1) + bonusStockFromBody;
        public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float finalRechargeInterval => Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));

        private void Awake() => OnSkillChanged();

        private void OnSkillChanged()
        {
            rechargeStopwatch = 0f;
            if (!skillDef) return;
            if (skillDef.fullRestockOnAssign) stock = maxStock;
            else if (stock > maxStock) stock = maxStock;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride o in _overrides)
                if (o.source == source && o.skillDef == skillDef && o.priority == priority) return;
            _overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            OnSkillChanged();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (_overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority) > 0)
                OnSkillChanged();
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool ExecuteIfReady()
        {
            if (!IsReady()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
        }
    }
}
