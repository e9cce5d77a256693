// Stand-in for the hook events (MonoMod HookGen On.RoR2.HealthComponent): TakeDamage and Heal run their chains; nothing here calls GetHealthBarValues.
namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;
        /// <summary>
        /// HookGen has no Chain members; in this stub, TakeDamage and Heal hooks run only when
        /// these folds are called.
        /// </summary>
        internal static orig_TakeDamage ChainTakeDamage(orig_TakeDamage body) => HookChain.Fold(TakeDamage, body, (h, o) => (s, d) => h(o, s, d));

        public delegate float orig_Heal(global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        public delegate float hook_Heal(orig_Heal orig, global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
        public static event hook_Heal Heal;
        internal static orig_Heal ChainHeal(orig_Heal body) => HookChain.Fold(Heal, body, (h, o) => (s, a, p, n) => h(o, s, a, p, n));

        public delegate global::RoR2.HealthComponent.HealthBarValues orig_GetHealthBarValues(global::RoR2.HealthComponent self);
        public delegate global::RoR2.HealthComponent.HealthBarValues hook_GetHealthBarValues(orig_GetHealthBarValues orig, global::RoR2.HealthComponent self);
        public static event hook_GetHealthBarValues GetHealthBarValues;
    }
}
