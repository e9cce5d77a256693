/*
 * Turns health lost into "hard damage" that blocks healing for a while, on the server only. OnHurt
 * converts each hit into AntiHp on a 100-unit scale and starts a cooldown. FixedUpdate runs down
 * the cooldown, then drains AntiHp. SyncBuff mirrors AntiHp as hidden buff stacks. The hooks
 * installed by Init read those stacks to cap healing and to shade the locked part of the health
 * bar, and feed damage into OnHurt.
 */
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components
{
    public class V1HardDamage : MonoBehaviour
    {
        public const float HardDamageMultiplier = 0.35f;
        public const float MaxAntiHp = 99f;
        public const float DrainPerSecond = 15f;
        public const float CooldownPerSecond = 1f;

        public const float UkMaxHp = 100f;

        public static BuffDef HardDamageBuff;

        private float _cooldown;
        private CharacterBody _body;

        public float AntiHp { get; private set; }

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// One unit is 1% of max health, so a max health of 250 gives a unit of 2.5.
        /// </summary>
        public static float HpUnit(CharacterBody body)
        {
            return body ? body.maxHealth / UkMaxHp : 0f;
        }

        public static float LostFraction(CharacterBody body)
        {
            if (!body || !HardDamageBuff)
                return 0f;
            // For example, 35 stacks lock 0.35 of full health.
            return body.GetBuffCount(HardDamageBuff) / UkMaxHp;
        }

        private static float DifficultyScaling()
        {
            DifficultyDef difficulty = Run.instance ? DifficultyCatalog.GetDifficultyDef(Run.instance.selectedDifficulty) : null;
            // Without a run, a scaling of 2 is assumed.
            return difficulty == null ? 2f : difficulty.scalingValue;
        }

        public void OnHurt(float healthLost)
        {
            if (!NetworkServer.active || healthLost <= 0f || !ModConfig.HardDamage.Value)
                return;
            float scale = DifficultyScaling();
            // Difficulties with a scaling below 1.5 never build hard damage.
            if (scale < 1.5f)
                return;

            float unit = HpUnit(_body);
            if (unit <= 0f)
                return;
            // With max health 200 and 40 health lost, the unit is 2, so this gives 20 units and
            // AntiHp rises by 7. The cooldown goes from 0 to 1, then gains 20 / 20 = 1 to reach 2.
            // This is integer division, so a hit under 20 units adds no extra cooldown.
            int units = Mathf.RoundToInt(healthLost / unit);
            AntiHp = Mathf.Min(AntiHp + units * HardDamageMultiplier, MaxAntiHp);
            if (_cooldown == 0)
                _cooldown++;
            if (scale >= 2.5f)
                _cooldown++;
            _cooldown += units / 20;
            SyncBuff();
        }

        /// <summary>
        /// The cooldown counts down at 1 per second, and AntiHp drains at 15 per second only once
        /// it reaches zero. Each new hit adds cooldown and so delays the drain. Turning the setting
        /// off clears both.
        /// </summary>
        private void FixedUpdate()
        {
            if (!NetworkServer.active)
                return;
            if (!ModConfig.HardDamage.Value && AntiHp > 0f)
            {
                AntiHp = 0f;
                _cooldown = 0f;
            }
            else if (_cooldown > 0f)
            {
                _cooldown = Mathf.MoveTowards(_cooldown, 0f, Time.fixedDeltaTime * CooldownPerSecond);
            }
            else if (AntiHp > 0f)
            {
                AntiHp = Mathf.MoveTowards(AntiHp, 0f, Time.fixedDeltaTime * DrainPerSecond);
            }
            SyncBuff();
        }

        private void SyncBuff()
        {
            if (!_body || !HardDamageBuff)
                return;
            // The count is rounded up, so even 0.1 AntiHp keeps one stack. SetBuffCount is called
            // only when the count changes.
            int wanted = Mathf.CeilToInt(AntiHp);
            if (_body.GetBuffCount(HardDamageBuff) != wanted)
                _body.SetBuffCount(HardDamageBuff.buffIndex, wanted);
        }

        public static void Init()
        {
            HardDamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            HardDamageBuff.name = "bdV1HardDamage";
            HardDamageBuff.canStack = true;
            HardDamageBuff.isDebuff = false;
            HardDamageBuff.isHidden = true;
            HardDamageBuff.buffColor = new Color(0.4f, 0.1f, 0.1f);
            R2API.ContentAddition.AddBuffDef(HardDamageBuff);

            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.HealthComponent.Heal += HealthComponent_Heal;
            On.RoR2.HealthComponent.GetHealthBarValues += HealthComponent_GetHealthBarValues;
        }

        private static float HealthComponent_Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            float locked = self ? LostFraction(self.body) : 0f;
            if (locked > 0f && NetworkServer.active)
            {
                // Healing can bring health no higher than the unlocked share of full health. With
                // full health 200, 0.35 locked and health 100, usable is 30, so a heal of 50
                // becomes 30. Above the cap the heal becomes 0.
                float usable = self.fullHealth * (1f - locked) - self.health;
                amount = Mathf.Min(amount, Mathf.Max(usable, 0f));
            }
            return orig(self, amount, procChainMask, nonRegen);
        }

        private static HealthComponent.HealthBarValues HealthComponent_GetHealthBarValues(On.RoR2.HealthComponent.orig_GetHealthBarValues orig, HealthComponent self)
        {
            HealthComponent.HealthBarValues values = orig(self);
            float locked = self ? LostFraction(self.body) : 0f;
            if (locked > 0f)
                values.curseFraction += (1f - values.curseFraction) * locked;
            return values;
        }

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            V1HardDamage tracker = NetworkServer.active && self ? self.GetComponent<V1HardDamage>() : null;
            if (!tracker || damageInfo == null || R2API.DamageAPI.HasModdedDamageType(damageInfo, ModDamageTypes.NoHardDamageType))
            {
                orig(self, damageInfo);
                return;
            }

            // The loss is read as health before minus health after. A killing hit is not recorded,
            // and damage tagged NoHardDamageType bypasses the tracker.
            float before = self.health;
            orig(self, damageInfo);
            if (self.alive)
                tracker.OnHurt(before - self.health);
        }
    }
}
