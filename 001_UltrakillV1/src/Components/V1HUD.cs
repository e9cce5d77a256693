/*
 * Draws the owning body's weapon readouts as an IMGUI overlay, but only on the client with
 * effective authority over that body. Awake finds the sibling weapon, coin and viewmodel
 * components and makes two 1x1 white textures, which are tinted through GUI.color to draw solid
 * rectangles. Each OnGUI pass draws the parry flash first if Flash has set an end time that is
 * still in the future. It then makes the text style once and runs the revolver, shotgun and
 * nailgun debug drawers, and each drawer returns early unless its weapon is the current one.
 */
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    // Weapon readouts drawn with IMGUI: coin charges, the piercer charge, the shotgun
    // core and pump indicators, the parry screen flash and a nailgun debug line.
    public class V1HUD : MonoBehaviour
    {
        private static readonly Color CoinFull = new Color(1f, 0.82f, 0.25f, 0.95f);
        private static readonly Color CoinEmpty = new Color(0.25f, 0.2f, 0.1f, 0.6f);
        private static readonly Color ChargeColor = new Color(1f, 0.3f, 0.2f, 0.95f);
        private static readonly Color CoreColor = new Color(0.25f, 0.55f, 1f, 0.95f);
        private static readonly Color PumpColor = new Color(0.3f, 1f, 0.35f, 0.95f);
        private static readonly Color DangerColor = new Color(1f, 0.25f, 0.25f, 0.95f);

        public CharacterBody Body;
        public V1WeaponManager WeaponManager;
        public V1CoinCharges CoinCharges;
        public V1ViewmodelController Viewmodel;

        private Texture2D _whiteTex;

        // Parry flash: held at full alpha, then a linear fade.
        public const float ParryFlashHold = 0.1f;
        public const float ParryFlashFade = 0.08f;
        public const float ParryFlashAlpha = 0.85f;
        /// <summary>
        /// Equals ParryFlashHold plus ParryFlashFade, so the alpha stays at full for 0.1 s and then
        /// fades over the last 0.08 s.
        /// </summary>
        public const float ParryFlashDuration = 0.18f;

        public const float HudBottomMargin = 0.2f;
        private Texture2D _flashTex;
        private float _flashEndTime;
        private GUIStyle _hudTextStyle;

        private void Awake()
        {
            Body = GetComponent<CharacterBody>();
            WeaponManager = GetComponent<V1WeaponManager>();
            CoinCharges = GetComponent<V1CoinCharges>();
            Viewmodel = GetComponent<V1ViewmodelController>();
            // A blank 1x1 texture that DrawRect tints per call, so one texture serves every
            // colour.
            _whiteTex = MakeTex(1, 1, Color.white);
            _flashTex = MakeTex(1, 1, Color.white);
        }

        // The two textures are made per instance, so they go with it.
        private void OnDestroy()
        {
            Destroy(_whiteTex);
            Destroy(_flashTex);
        }

        public void Flash()
        {
            // Unscaled time keeps the flash length independent of Time.timeScale. A second call
            // simply restarts the full duration.
            _flashEndTime = Time.unscaledTime + ParryFlashDuration;
        }

        private Texture2D MakeTex(int width, int height, Color col)
        {
            Color[] pix = new Color[width * height];
            // Every pixel is set before Apply uploads the texture, so the texture is uniformly one
            // colour.
            for (int i = 0; i < pix.Length; i++) pix[i] = col;
            Texture2D tex = new Texture2D(width, height);
            tex.SetPixels(pix);
            tex.Apply();
            return tex;
        }

        private void OnGUI()
        {
            // Non-authoritative copies of the body draw nothing, not even the flash.
            if (!Body || !Body.hasEffectiveAuthority) return;

            float remaining = _flashEndTime - Time.unscaledTime;
            if (remaining > 0f)
            {
                // Alpha: held at full, then linear decay over the last ParryFlashFade seconds.
                Color prev = GUI.color;
                // Alpha is 0.85 × clamp01(remaining / 0.08). With 0.04 s left this gives 0.85 ×
                // 0.5 = 0.425, and while more than 0.08 s remains it stays at 0.85.
                GUI.color = new Color(1f, 1f, 1f,
                    ParryFlashAlpha * Mathf.Clamp01(remaining / ParryFlashFade));
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), _flashTex);
                GUI.color = prev;
            }

            // GUI.skin can only be read during OnGUI, so the style is built here rather than in
            // Awake.
            InitStyles();

            DrawRevolverDisplay();
            DrawShotgunDisplay();
            DrawFireRateDebug(40f, Screen.height * 0.8f - 120f);
        }

        // The revolver's display: coin charges for the marksman, a charge bar for the
        // piercer that blinks white once full. Positioned on the viewmodel's monitor when
        // it is in view. Hidden while a weapon screen shows the current weapon.
        private void DrawRevolverDisplay()
        {
            if (!WeaponManager) return;
            bool marksman = WeaponManager.CurrentWeapon == V1WeaponManager.WeaponType.RevolverMarksman;
            bool piercer = WeaponManager.CurrentWeapon == V1WeaponManager.WeaponType.RevolverPiercer;
            if (!marksman && !piercer) return;
            // The readout is skipped when the viewmodel's screens already show the current weapon,
            // so the same information is not drawn twice.
            if (Viewmodel && Viewmodel.Screens && Viewmodel.Screens.ShowsWeapon(WeaponManager.CurrentWeapon)) return;

            Vector2 origin = new Vector2(Screen.width * 0.72f, Screen.height * 0.78f);
            if (Viewmodel && Viewmodel.Monitor && Viewmodel.ViewCamera)
            {
                Vector3 sp = Viewmodel.ViewCamera.WorldToScreenPoint(Viewmodel.Monitor.position);
                // WorldToScreenPoint measures y from the bottom while GUI measures it from the
                // top, hence the flip. A z of 0 or less puts the monitor behind the camera, so the
                // fixed fallback origin is kept.
                if (sp.z > 0f) origin = new Vector2(sp.x, Screen.height - sp.y);
            }

            // The dot size scales with screen height with a minimum of 8 px. At 1080 px tall it is
            // 12 px.
            float dot = Mathf.Max(8f, Screen.height / 90f);

            if (marksman && CoinCharges)
            {
                int max = CoinCharges.MaxCoins;
                int full = Mathf.FloorToInt(CoinCharges.Charges);
                // Dots are 1.2 dots wide on a 1.6-dot pitch, centred on the origin. With 4 coins
                // and a 12 px dot the row is 76.8 px wide and the first dot starts 38.4 px left of
                // the origin.
                float total = max * dot * 1.6f;
                for (int i = 0; i < max; i++)
                {
                    Rect dotRect = new Rect(origin.x - total * 0.5f + i * dot * 1.6f,
                        origin.y - dot * 0.5f, dot * 1.2f, dot);
                    DrawRect(dotRect, CoinEmpty);
                    // With Charges = 2.5, dots 0 and 1 are full, dot 2 fills by RechargeProgress
                    // at reduced alpha, and dot 3 stays empty. The fill grows upward from the
                    // dot's bottom edge.
                    float level = i < full ? 1f : i == full ? CoinCharges.RechargeProgress : 0f;
                    if (level > 0f)
                    {
                        Color col = i < full ? CoinFull : new Color(CoinFull.r, CoinFull.g, CoinFull.b, 0.45f);
                        DrawRect(new Rect(dotRect.x, dotRect.yMax - dotRect.height * level,
                            dotRect.width, dotRect.height * level), col);
                    }
                }
            }
            else if (piercer)
            {
                // The bar fills as the shot charges and blinks white once it's full.
                float charge = WeaponManager.PiercerCharge;
                Rect bar = new Rect(origin.x - dot * 3f, origin.y - dot * 0.4f, dot * 6f, dot * 0.8f);
                DrawRect(bar, CoinEmpty);
                // Once the charge is at least 1, the phase wraps twelve times a second and spends
                // half of each cycle white.
                Color col = charge >= 1f && Mathf.Repeat(Time.time * 12f, 1f) > 0.5f ? Color.white : ChargeColor;
                if (charge > 0f)
                    DrawRect(new Rect(bar.x, bar.y, bar.width * charge, bar.height), col);
            }
        }

        // The shotgun's display: the core meter or the pump's three pips. Hidden while a
        // weapon screen shows the current weapon.
        private void DrawShotgunDisplay()
        {
            if (!WeaponManager) return;
            bool core = WeaponManager.CurrentWeapon == V1WeaponManager.WeaponType.Shotgun;
            bool pump = WeaponManager.CurrentWeapon == V1WeaponManager.WeaponType.ShotgunPump;
            if (!core && !pump) return;
            if (Viewmodel && Viewmodel.Screens && Viewmodel.Screens.ShowsWeapon(WeaponManager.CurrentWeapon)) return;

            float dot = Mathf.Max(8f, Screen.height / 90f);
            Vector2 origin = new Vector2(Screen.width * 0.72f, Screen.height * 0.78f);
            if (core)
            {
                // The core bar is eight dots wide. Unlike the revolver display, it always sits at
                // the fixed screen origin.
                Rect bar = new Rect(origin.x - dot * 4f, origin.y - dot * 0.4f, dot * 8f, dot * 0.8f);
                DrawRect(bar, CoinEmpty);
                // A live CoreCharge wins and shades the bar from blue to red as it rises.
                // Otherwise a partial CoreCharges shows a grey recharge fill, and a value of 1 or
                // more shows a full blue bar.
                if (WeaponManager.CoreCharge > 0f)
                    DrawRect(new Rect(bar.x, bar.y, bar.width * WeaponManager.CoreCharge, bar.height),
                        Color.Lerp(CoreColor, DangerColor, WeaponManager.CoreCharge));
                else if (WeaponManager.CoreCharges < 1f)
                    DrawRect(new Rect(bar.x, bar.y, bar.width * WeaponManager.CoreCharges, bar.height),
                        new Color(0.5f, 0.5f, 0.5f, 0.8f));
                else
                    DrawRect(bar, CoreColor);
                // Returning here keeps the pump pips from drawing while the core shotgun is held.
                return;
            }

            int reloads = WeaponManager.ShotgunPumps;
            const int tiers = 3;

            // The charged shot blinks between the overcharge colour and black, at a rate
            // set by the overcharge level.
            bool charged = reloads >= tiers;
            int overcharge = WeaponManager.Overcharge;
            float blinkRate = V1WeaponScreens.OverchargeBlinkRate(overcharge);
            for (int i = 0; i < tiers; i++)
            {
                // Pips use the same 1.2-dot width and 1.6-dot pitch as the coins, starting 2.4
                // dots left of the origin.
                Rect dotRect = new Rect(origin.x - dot * 2.4f + i * dot * 1.6f, origin.y - dot * 0.5f,
                    dot * 1.2f, dot);
                DrawRect(dotRect, CoinEmpty);
                if (i < reloads)
                {
                    Color col = charged
                        ? (Mathf.Repeat(Time.time * blinkRate, 1f) > 0.5f
                            ? V1WeaponScreens.OverchargeColor(overcharge) : Color.black)
                        : Color.Lerp(PumpColor, DangerColor, i / Mathf.Max(1f, tiers - 1f));
                    DrawRect(dotRect, col);
                }
            }
        }

        // Nailgun fire-rate debug readout, toggled in the mod config.
        private void DrawFireRateDebug(float x, float y)
        {
            // Draws nothing unless the config toggle is on.
            if (!ModConfig.ShowFireRateDebug.Value || !WeaponManager) return;
            V1Nailgun nailgun = GetComponent<V1Nailgun>();
            if (!nailgun) return;
            bool overheat = WeaponManager.CurrentWeapon == V1WeaponManager.WeaponType.NailgunOverheat;
            if (!overheat && WeaponManager.CurrentWeapon != V1WeaponManager.WeaponType.Nailgun) return;
            // Expected interval scales with the host's attack speed.
            float speed = Body ? Mathf.Max(0.1f, Body.attackSpeed) : 1f;
            float baseInterval = overheat ? nailgun.OverheatInterval : V1Nailgun.FireInterval;
            // For example, a 0.05 s base interval at attack speed 2 gives 0.025 s, shown as 40.0/s
            // and 25 ms.
            float actualInterval = baseInterval / speed;
            // The overheat variant reports its own heat and firing state instead of the standard
            // nailgun's.
            float heat = overheat
                ? nailgun.OverheatHeat
                : nailgun.Heat;
            string line =
                $"<color=#FF8040>DEBUG</color> NAILS/S: {nailgun.ShotsLastSecond}   " +
                $"EXPECTED: {1f / actualInterval:0.0}/s ({actualInterval * 1000f:0} ms)   " +
                $"HEAT: {heat:0.00}   SINKS: {nailgun.HeatSinks:0.00}   " +
                $"BURNOUT: {nailgun.BurnOut}   " +
                $"ATK SPD: {speed:0.00}   FIRING: {(overheat ? nailgun.OverheatFiring : nailgun.Firing)}";
            GUI.Label(new Rect(x, y, 900, 24), line, _hudTextStyle);
        }

        /// <summary>
        /// The previous GUI.color is restored afterwards so the tint does not leak into later
        /// draws.
        /// </summary>
        private void DrawRect(Rect rect, Color color)
        {
            Color prev = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, _whiteTex);
            GUI.color = prev;
        }

        private void InitStyles()
        {
            // The style is built on the first OnGUI call and then reused.
            if (_hudTextStyle == null)
            {
                _hudTextStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold };
                // The 0.85 value is reused as each RGB channel, giving a light grey text colour.
                _hudTextStyle.normal.textColor = new Color(ParryFlashAlpha, ParryFlashAlpha, ParryFlashAlpha);
            }
        }
    }
}
