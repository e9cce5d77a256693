using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The Marksman's coin bank. It lives on the body, so it refills while another weapon is held:
    /// one coin per recharge interval of the coin skill, scaled by the secondary's cooldownScale,
    /// up to the skill's coins plus the secondary's bonus stock. The secondary slot only displays it.
    /// </summary>
    public class V1CoinCharges : MonoBehaviour
    {
        private CharacterBody _body;

        public float Charges { get; private set; }
        public int MaxCoins => Skills.SecondaryCoinSkillDef.baseMaxStock + (Secondary ? Secondary.bonusStockFromBody : 0);
        /// <summary>Fill of the coin that is recharging; 0 when the bank is full.</summary>
        public float RechargeProgress => Charges >= MaxCoins ? 0f : Charges - Mathf.Floor(Charges);

        private GenericSkill Secondary => _body && _body.skillLocator ? _body.skillLocator.secondary : null;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
        }

        // The bank starts full.
        private void Start()
        {
            Charges = MaxCoins;
        }

        private void Update()
        {
            // Only the authority spends and refills coins.
            if (!_body || !_body.hasEffectiveAuthority)
                return;
            float scale = Secondary ? Mathf.Max(0.05f, Secondary.cooldownScale) : 1f;
            Charges = Mathf.Min(MaxCoins, Charges + Time.deltaTime / (Skills.SecondaryCoinSkillDef.baseRechargeInterval * scale));
        }

        /// <summary>Spends one whole coin; false when less than one is banked.</summary>
        public bool TryConsume()
        {
            if (Charges < 1f)
                return false;
            Charges -= 1f;
            return true;
        }
    }
}
