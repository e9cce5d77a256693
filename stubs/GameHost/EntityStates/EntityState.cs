// Stand-in for the game (RoR2, EntityStates): the entity state base, run by its EntityStateMachine, with its common components.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Frozen, Death }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public RigidbodyMotor rigidbodyMotor => GetComponent<RigidbodyMotor>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        /// <summary>
        /// These bodies are empty in this stub, so fixedAge and age never advance; in the game,
        /// EntityState.FixedUpdate and Update add the frame time to them.
        /// </summary>
        public virtual void FixedUpdate() { }
        public virtual void Update() { }
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }
        /// <summary>
        /// This does nothing in this stub; in the game it plays the named state on the model's
        /// Animator.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f) { }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }

        public Ray GetAimRay()
        {
            if (inputBank) return new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        public bool RollCrit() => characterBody && characterBody.RollCrit();
        /// <summary>
        /// These aim and recoil methods are empty in this stub; in the game they turn the body
        /// toward the aim and kick the camera.
        /// </summary>
        public void StartAimMode(float duration = 2f, bool snap = false) { }
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false) { }
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        public bool IsKeyDownAuthority() => activatorSkillSlot && inputBank && inputBank.IsSkillDown(skillLocator, activatorSkillSlot);
    }

    public class Idle : EntityState { }
}
