/*
 * Keeps the small displays on each weapon model in step with the V1 body's weapon state. Init must
 * run first: it takes the weapon components off the body object, searches each built weapon part
 * for sliders, named images, text and renderer material slots, and caches them per weapon type.
 * Each LateUpdate then reads the current weapon from the weapon manager. The railcannon rig and
 * the shotgun heat-sink glow refresh every frame; the other screens refresh only while their
 * weapon is equipped, so a holstered weapon's screen keeps its last look. Renderer tints go
 * through one shared property block, which is read back from each renderer before it is written.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Drives the small screens on the weapon models - the piercer battery,
    /// the marksman coins, the nailgun, shotgun, railcannon and rocket
    /// launcher readouts - for whichever weapon is currently equipped.
    /// </summary>
    public class V1WeaponScreens : MonoBehaviour
    {
        /// <summary>
        /// Meters blend toward this colour as core charge or pumps build; the other RGB constants
        /// below are the tints that particular screens move toward.
        /// </summary>
        private static readonly Color DangerColor = new Color(1f, 0.25f, 0.25f);
        /// <summary>
        /// Property IDs are hashed once here, so the per-frame property block writes skip string
        /// lookups.
        /// </summary>
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int TintColorId = Shader.PropertyToID("_TintColor");
        private static readonly Color AttractorColor = new Color(0.25f, 0.906f, 1f);
        private static readonly Color OverheatColor = new Color(0.58f, 1f, 0.03f);
        private static readonly Color NailgunEmptyColor = new Color(0.33f, 0.33f, 0.33f);
        private static readonly Color NailgunHeatColor = new Color(1f, 0.5f, 0f);
        private static readonly int EmColorId = Shader.PropertyToID("_EmColor");
        private static readonly Color ShellHeatColor = new Color(1f, 0.24f, 0f);
        /// <summary>
        /// Names of the rocket screen images that take the rocket tint; a name that cannot be found
        /// in the part is skipped.
        /// </summary>
        private static readonly string[] RocketColorables =
            { "Fade", "Outer Ring", "1", "2", "3", "4", "Inner Ring" };
        private static readonly Color FreezeframeColor = new Color(0.25f, 0.906f, 1f);
        private static readonly Color CannonColor = new Color(0.27f, 1f, 0.27f);

        /// <summary>
        /// A weapon part's slider bar. It keeps the fill's authored colour so tinting can blend
        /// back to it.
        /// </summary>
        private class Meter
        {
            public Slider Slider;
            public Image Fill;
            public Color BaseColor;
            public Image Background;
        }

        /// <summary>
        /// Holds the panel's authored colour, which UpdateCoinPanels restores once the panel is
        /// fully charged.
        /// </summary>
        private class CoinPanel
        {
            public Image Image;
            public Color ChargedColor;
        }

        /// <summary>
        /// Cached display pieces of one nailgun or sawblade part. Any piece may be missing and is
        /// then skipped at update time.
        /// </summary>
        private class NailgunScreen
        {
            public Text Ammo;
            public Animator Animator;
            /// <summary>(transform, spin sign) of the spinning barrels.</summary>
            public readonly List<(Transform root, float sign)> Spinners = new List<(Transform, float)>();
            public readonly List<Image> Bars = new List<Image>();
            public readonly List<Renderer> Barrels = new List<Renderer>();
        }

        /// <summary>
        /// Keyed by the WeaponType cast to int. Each part has at most one meter: the first slider
        /// found active in it.
        /// </summary>
        private readonly Dictionary<int, Meter> _meters = new Dictionary<int, Meter>();
        private readonly List<CoinPanel> _coinPanels = new List<CoinPanel>();
        private readonly Dictionary<int, NailgunScreen> _nailgunScreens = new Dictionary<int, NailgunScreen>();
        /// <summary>Shotgun heat-sink materials (renderer, material index).</summary>
        private readonly List<(Renderer, int)> _shellHeat = new List<(Renderer, int)>();
        private V1WeaponManager _weapons;
        private V1CoinCharges _coins;
        // The shell glow scales with body.attackSpeed.
        private CharacterBody _body;
        /// <summary>Nailgun (or sawblade) state behind its screens.</summary>
        private V1Nailgun _nailgun;
        /// <summary>
        /// Scratch block shared by every renderer tint write. Each write first reads the renderer's
        /// own block into it, so values never carry over from one renderer to the next.
        /// </summary>
        private MaterialPropertyBlock _heatBlock;

        /// <summary>
        /// Material name prefix that marks the railcannon's body and pip glow slots, as opposed to
        /// its other emissive slots.
        /// </summary>
        public const string RailcannonGlowMaterial = "M_Railcannon CustomColor";
        /// <summary>
        /// Largest per-axis offset, in local units, of the jitter applied while the railcannon is
        /// ready.
        /// </summary>
        public const float RailcannonShake = 0.005f;
        /// <summary>
        /// Railcannon render slots in three groups, plus the root and its rest position. Jitter is
        /// applied as an offset from that rest position and is undone when the cannon is not ready.
        /// </summary>
        private class RailcannonScreen
        {
            public readonly List<(Renderer renderer, int material)> Body = new List<(Renderer, int)>();
            public readonly List<(Renderer renderer, int material)> Pips = new List<(Renderer, int)>();
            public readonly List<(Renderer renderer, int material)> Emissive = new List<(Renderer, int)>();
            /// <summary>The FullCharge rig, tinted to the electric colour.</summary>
            public GameObject FullCharge;
            public Light FullChargeLight;
            public Transform Root;
            public Vector3 RootPosition;
        }
        private RailcannonScreen _railcannonScreen;

        /// <summary>
        /// Scaled seconds the shotgun heat sinks stay at full glow after a shot. ShellCoolRate then
        /// brings them to zero in a further 0.4 scaled seconds (1 / 2.5).
        /// </summary>
        public const float ShellReleaseDelay = 0.38618183f;
        public const float ShellCoolRate = 2.5f;
        private V1Railcannon _railcannon;

        /// <summary>Whether this weapon has a screen set to drive.</summary>
        public bool ShowsWeapon(V1WeaponManager.WeaponType weapon)
        {
            // Each case mirrors what Init cached for that weapon. The piercer also needs the full
            // battery texture, because UpdatePiercer draws nothing without it.
            switch (weapon)
            {
                case V1WeaponManager.WeaponType.RevolverPiercer:
                    return (_batteryScreen || _piercerScreen) && _batteryFull;
                case V1WeaponManager.WeaponType.RevolverMarksman:
                    return _coinPanels.Count > 0;
                case V1WeaponManager.WeaponType.Nailgun:
                case V1WeaponManager.WeaponType.NailgunOverheat:
                case V1WeaponManager.WeaponType.SawbladeAttractor:
                case V1WeaponManager.WeaponType.SawbladeOverheat:
                    return _nailgunScreens.TryGetValue((int)weapon, out var screen) &&
                           (screen.Ammo || screen.Bars.Count > 0);
                case V1WeaponManager.WeaponType.Shotgun:
                case V1WeaponManager.WeaponType.ShotgunPump:
                    return _meters.ContainsKey((int)weapon);
                case V1WeaponManager.WeaponType.RailcannonElectric:
                    return _railcannonScreen != null;
                case V1WeaponManager.WeaponType.RocketFreeze:
                case V1WeaponManager.WeaponType.RocketCannonball:
                    return _rocketScreens.ContainsKey((int)weapon);
                default:
                    return false;
            }
        }

        // A set whose weapon has no built part here simply never shows.
        public void Init(GameObject bodyObject, Dictionary<int, GameObject> weaponParts)
        {
            // Components the body lacks stay null; each update method checks the one it needs and
            // returns early.
            _weapons = bodyObject.GetComponent<V1WeaponManager>();
            _coins = bodyObject.GetComponent<V1CoinCharges>();
            _nailgun = bodyObject.GetComponent<V1Nailgun>();
            _railcannon = bodyObject.GetComponent<V1Railcannon>();
            _launcher = bodyObject.GetComponent<V1RocketLauncher>();
            _body = bodyObject.GetComponent<CharacterBody>();
            // Loads the textures before any part is searched, so ShowsWeapon can report the
            // piercer as soon as Init returns.
            LoadTextures();

            // Every part gets a meter if it has an active slider. A part that is null or
            // destroyed, or that has no such slider, gets none.
            foreach (var entry in weaponParts)
            {
                if (!entry.Value) continue;
                var slider = FirstActiveSlider(entry.Value);
                if (!slider) continue;
                var fill = slider.fillRect ? slider.fillRect.GetComponent<Image>() : null;
                // GetComponentInParent starts at the parent itself, so the background is the
                // nearest Image at or above the slider's parent.
                var background = slider.transform.parent
                    ? slider.transform.parent.GetComponentInParent<Image>() : null;
                _meters[entry.Key] = new Meter
                {
                    Slider = slider,
                    Fill = fill,
                    BaseColor = fill ? fill.color : Color.white,
                    Background = background,
                };
            }

            if (weaponParts.TryGetValue((int)V1WeaponManager.WeaponType.RevolverMarksman, out var marksman)
                && marksman)
            {
                // Panels are found by consecutive index from 0 and the search stops at the first
                // missing number. CoinPanel_0 to CoinPanel_2 gives three panels, and a gap hides
                // any panels after it.
                for (int i = 0; ; i++)
                {
                    var panel = FindDeep(marksman.transform, "CoinPanel_" + i);
                    var panelImage = panel ? panel.GetComponent<Image>() : null;
                    if (!panelImage) break;
                    _coinPanels.Add(new CoinPanel
                    {
                        Image = panelImage,
                        // The panel's authored colour is its charged colour.
                        ChargedColor = panelImage.color,
                    });
                }
            }

            // Created here, before LateUpdate can pass its weapon-manager check, because the
            // nailgun, railcannon and shell glow writes all reuse it.
            _heatBlock = new MaterialPropertyBlock();
            foreach (var weapon in new[]
            {
                V1WeaponManager.WeaponType.Nailgun,
                V1WeaponManager.WeaponType.NailgunOverheat,
                V1WeaponManager.WeaponType.SawbladeAttractor,
                V1WeaponManager.WeaponType.SawbladeOverheat,
            })
            {
                if (!weaponParts.TryGetValue((int)weapon, out var part) || !part) continue;
                var set = new NailgunScreen();
                // Only a renderer whose first shared material name starts with BarrelHeat counts
                // as a glowing barrel.
                foreach (var renderer in part.GetComponentsInChildren<Renderer>(true))
                    if (renderer.sharedMaterial && renderer.sharedMaterial.name.StartsWith("BarrelHeat"))
                        set.Barrels.Add(renderer);
                set.Animator = part.GetComponentInChildren<Animator>(true);
                var barrelL = FindDeep(part.transform, "Barrel_L");
                var barrelR = FindDeep(part.transform, "Barrel_R");
                // The opposite signs make the two barrels turn in opposite directions at the same
                // speed.
                if (barrelL) set.Spinners.Add((barrelL, -1f));
                if (barrelR) set.Spinners.Add((barrelR, 1f));
                var text = FindDeep(part.transform, "AmmoText");
                set.Ammo = text ? text.GetComponent<Text>() : null;
                // Heat-sink bars use the same consecutive-index search as the coin panels.
                for (int i = 0; ; i++)
                {
                    var bar = FindDeep(part.transform, "HeatSink_" + i);
                    var barImage = bar ? bar.GetComponent<Image>() : null;
                    if (!barImage) break;
                    set.Bars.Add(barImage);
                }
                _nailgunScreens[(int)weapon] = set;
            }

            foreach (var weapon in new[]
            {
                V1WeaponManager.WeaponType.Shotgun,
                V1WeaponManager.WeaponType.ShotgunPump,
            })
            {
                if (!weaponParts.TryGetValue((int)weapon, out var part) || !part) continue;
                // Each matching material slot is kept with its index, so its glow can be set per
                // sub-mesh without touching the renderer's other materials.
                foreach (var renderer in part.GetComponentsInChildren<Renderer>(true))
                {
                    var materials = renderer.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                        if (materials[i] && materials[i].name.StartsWith("HeatSinkHeat"))
                            _shellHeat.Add((renderer, i));
                }
            }

            if (weaponParts.TryGetValue((int)V1WeaponManager.WeaponType.RailcannonElectric, out var railcannon)
                && railcannon)
            {
                var rig = new RailcannonScreen
                {
                    Root = railcannon.transform,
                    RootPosition = railcannon.transform.localPosition,
                };
                // Pips are ordered by renderer name.
                var pips = new SortedDictionary<string, (Renderer, int)>();
                foreach (var renderer in railcannon.GetComponentsInChildren<Renderer>(true))
                {
                    // One sub-mesh per material, so sharedMaterials indexing
                    // matches GetPropertyBlock(index).
                    var materials = renderer.sharedMaterials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        // A slot with _EmColor goes to Emissive unless it is a glow material. Glow
                        // slots are split into pips or body by the renderer's name.
                        if (materials[i] && materials[i].HasProperty(EmColorId)
                            && !materials[i].name.StartsWith(RailcannonGlowMaterial))
                            rig.Emissive.Add((renderer, i));
                        else if (materials[i] && materials[i].name.StartsWith(RailcannonGlowMaterial))
                        {
                            // If two pip renderers share a name, only the last slot found is kept.
                            if (renderer.name.StartsWith("Pips_"))
                                pips[renderer.name] = (renderer, i);
                            else
                                rig.Body.Add((renderer, i));
                        }
                    }
                }
                // The sorted values fix the pip order that UpdateRailcannon fills from charge.
                rig.Pips.AddRange(pips.Values);
                var full = FindDeep(railcannon.transform, "FullCharge");
                if (full)
                {
                    rig.FullCharge = full.gameObject;
                    rig.FullChargeLight = full.GetComponentInChildren<Light>(true);
                    // The light and particle start colours are set only once, here. FullCharge
                    // then starts hidden and is shown only while the cannon is in hand and ready.
                    if (rig.FullChargeLight) rig.FullChargeLight.color = V1Electricity.ElectricColor;
                    foreach (var particle in full.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        var main = particle.main;
                        main.startColor = V1Electricity.ElectricColor;
                    }
                    rig.FullCharge.SetActive(false);
                }
                _railcannonScreen = rig;
            }

            foreach (var weapon in new[]
            {
                V1WeaponManager.WeaponType.RocketFreeze,
                V1WeaponManager.WeaponType.RocketCannonball,
            })
            {
                if (!weaponParts.TryGetValue((int)weapon, out var part) || !part) continue;
                var screen = new RocketScreen
                {
                    Root = part.transform,
                    RootPosition = part.transform.localPosition,
                };
                // The arm and meter may be absent; each is null-checked every frame.
                var ring = FindDeep(part.transform, "Inner Ring");
                screen.Meter = ring ? ring.GetComponent<Image>() : null;
                screen.Arm = FindDeep(part.transform, "Clock Center") as RectTransform;
                foreach (var name in RocketColorables)
                {
                    var piece = FindDeep(part.transform, name);
                    var image = piece ? piece.GetComponent<Image>() : null;
                    // The authored alpha is stored so that later tinting replaces only the RGB and
                    // scales the alpha.
                    if (image) screen.Colorables.Add((image, image.color.a));
                }
                _rocketScreens[(int)weapon] = screen;
            }

            if (weaponParts.TryGetValue((int)V1WeaponManager.WeaponType.RevolverPiercer, out var piercer)
                && piercer)
            {
                // The piercer uses a UI battery image if it has one, and otherwise the Monitor
                // renderer. _screenBlock exists only when this part was built.
                var raw = FindDeep(piercer.transform, "BatteryScreen");
                _batteryScreen = raw ? raw.GetComponent<RawImage>() : null;
                var monitor = FindDeep(piercer.transform, "Monitor");
                _piercerScreen = monitor ? monitor.GetComponent<Renderer>() : null;
                _screenBlock = new MaterialPropertyBlock();
            }
        }

        /// <summary>First descendant slider that still has an active
        /// ancestor chain up to the weapon part.</summary>
        private static Slider FirstActiveSlider(GameObject part)
        {
            // Inactive children are included, so an inactive slider is found here and then
            // rejected by the walk below.
            foreach (var slider in part.GetComponentsInChildren<Slider>(true))
            {
                bool active = true;
                // The walk stops before the part itself, so the part's own active state is not
                // checked.
                for (var t = slider.transform; t && t != part.transform; t = t.parent)
                    if (!t.gameObject.activeSelf) { active = false; break; }
                if (active) return slider;
            }
            // A null result means the part gets no meter.
            return null;
        }

        private static Texture2D _batteryLow, _batteryMid, _batteryFull;
        private static Texture2D[] _batteryCharging;

        /// <summary>
        /// The textures are static and shared by every instance. The full texture doubles as the
        /// loaded flag, so if it fails to load, the next Init tries again.
        /// </summary>
        private static void LoadTextures()
        {
            if (_batteryFull) return;
            _batteryLow = ModAssets.LoadAsset<Texture2D>("batterylow");
            _batteryMid = ModAssets.LoadAsset<Texture2D>("batterymid");
            _batteryFull = ModAssets.LoadAsset<Texture2D>("batteryfull");
            // UpdatePiercer picks frames 0 to 2 of this array by piercer charge.
            _batteryCharging = new[]
            {
                ModAssets.LoadAsset<Texture2D>("batterycharging1"),
                ModAssets.LoadAsset<Texture2D>("batterycharging2"),
                ModAssets.LoadAsset<Texture2D>("batterycharging3"),
            };
        }

        private void LateUpdate()
        {
            // Until Init sets the weapon manager, nothing is drawn, which also keeps the shared
            // property blocks from being used while they are still null.
            if (!_weapons) return;
            // The railcannon update runs even when the cannon is holstered, so its jitter and
            // FullCharge rig are reset as soon as it leaves the hand.
            UpdateRailcannon(_weapons.CurrentWeapon == V1WeaponManager.WeaponType.RailcannonElectric);
            // Shell glow runs whatever the weapon, so a shotgun's heat sinks keep cooling while
            // holstered.
            UpdateShellHeat();
            switch (_weapons.CurrentWeapon)
            {
                case V1WeaponManager.WeaponType.RevolverPiercer:
                    UpdatePiercer();
                    break;
                case V1WeaponManager.WeaponType.RevolverMarksman:
                    UpdateCoinPanels();
                    break;
                case V1WeaponManager.WeaponType.Shotgun:
                    UpdateCoreMeter();
                    break;
                case V1WeaponManager.WeaponType.RocketFreeze:
                case V1WeaponManager.WeaponType.RocketCannonball:
                    UpdateRocketLauncher(_weapons.CurrentWeapon);
                    break;
                case V1WeaponManager.WeaponType.ShotgunPump:
                    UpdatePumpMeter();
                    break;
                case V1WeaponManager.WeaponType.Nailgun:
                    // The plain nailgun and the attractor show a rounded ammo or saw count, with
                    // magnet charge as the bars. The overheat variants pass null ammo, which
                    // clears the text, and show heat sinks as the bars.
                    if (_nailgun)
                        UpdateNailgun(V1WeaponManager.WeaponType.Nailgun, _nailgun.Heat, _nailgun.MagnetCharge,
                            Mathf.RoundToInt(_nailgun.Ammo).ToString(), AttractorColor);
                    break;
                case V1WeaponManager.WeaponType.SawbladeAttractor:
                    if (_nailgun)
                        UpdateNailgun(V1WeaponManager.WeaponType.SawbladeAttractor, _nailgun.Heat, _nailgun.MagnetCharge,
                            Mathf.RoundToInt(_nailgun.Saws).ToString(), AttractorColor);
                    break;
                case V1WeaponManager.WeaponType.SawbladeOverheat:
                    if (_nailgun)
                        UpdateNailgun(V1WeaponManager.WeaponType.SawbladeOverheat,
                            _nailgun.SawHeat, _nailgun.SawHeatSinks, null, OverheatColor);
                    // Animator layer 1 gets weight 0.9 while no heat sink is whole, and otherwise
                    // 60% of heat; for example, heat 0.5 gives 0.3.
                    if (_nailgun)
                        SetNailgunSteadiness(V1WeaponManager.WeaponType.SawbladeOverheat,
                            _nailgun.SawHeatSinks < 1f ? 0.9f : _nailgun.SawHeat * 0.6f);
                    break;
                case V1WeaponManager.WeaponType.NailgunOverheat:
                    if (_nailgun)
                        UpdateNailgun(V1WeaponManager.WeaponType.NailgunOverheat,
                            _nailgun.OverheatHeat, _nailgun.HeatSinks, null, OverheatColor);
                    // The nailgun adds burn out, which sets the weight to 0 before the other
                    // checks apply.
                    if (_nailgun)
                        SetNailgunSteadiness(V1WeaponManager.WeaponType.NailgunOverheat,
                            _nailgun.BurnOut ? 0f : _nailgun.HeatSinks < 1f ? 0.9f : _nailgun.OverheatHeat * 0.6f);
                    break;
            }
        }

        // --- Rocket launcher ---

        private class RocketScreen
        {
            public Transform Root;
            public Vector3 RootPosition;
            public Image Meter;            // "Inner Ring" filled-arc ring
            public RectTransform Arm;      // "Clock Center": the dial arm
            /// <summary>Colorable images with their authored alphas.</summary>
            public readonly List<(Image, float)> Colorables = new List<(Image, float)>();
        }

        /// <summary>
        /// Keyed by the rocket WeaponType cast to int; only the variants Init found a part for have
        /// an entry.
        /// </summary>
        private readonly Dictionary<int, RocketScreen> _rocketScreens = new Dictionary<int, RocketScreen>();
        private V1RocketLauncher _launcher;

        private void UpdateRocketLauncher(V1WeaponManager.WeaponType weapon)
        {
            // Without the launcher or a cached screen for this rocket weapon, nothing is drawn.
            if (!_launcher || !_rocketScreens.TryGetValue((int)weapon, out var screen)) return;

            // Arm rotation Lerp(360, 0, meter).
            float meter;
            float alphaScale = 1f;
            Color target;
            Vector3 shake = Vector3.zero;
            if (weapon == V1WeaponManager.WeaponType.RocketFreeze)
            {
                // The freeze meter is the fraction of freeze time left: 3 of 6 gives 0.5, which
                // puts the arm at 180 degrees.
                meter = _launcher.FreezeTime / _launcher.FreezeCapacity;
                target = FreezeframeColor;
            }
            else
            {
                float windup = _launcher.CannonWindup;
                // Windup takes over the meter while it is above zero; otherwise the cannonball
                // charge is used, capped at 1.
                meter = windup > 0f ? windup : Mathf.Min(1f, _launcher.CannonballCharge);
                target = CannonColor;
                if (windup > 0f)
                {
                    // Winding up reddens and shakes the screen.
                    target = Color.Lerp(CannonColor, Color.red, windup);
                    // Shake on each axis spans plus or minus windup/100; for example, windup 0.5
                    // gives at most 0.005.
                    float amount = windup / 100f;
                    shake = new Vector3(Random.Range(-amount, amount), Random.Range(-amount, amount), Random.Range(-amount, amount));
                }
                else if (_launcher.CannonballCharge < 1f)
                    alphaScale = 0.5f; // half alpha until charged
            }
            // Mathf.Lerp clamps the meter, so the arm stays between 360 and 0 degrees; meter 0.25
            // gives 270.
            if (screen.Arm) screen.Arm.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(360f, 0f, meter));
            if (screen.Meter) screen.Meter.fillAmount = meter;
            // The whole face takes the tint; each piece keeps its authored alpha.
            foreach (var (image, a) in screen.Colorables)
                if (image) image.color = new Color(target.r, target.g, target.b, a * alphaScale);
            // The position is rebuilt from the stored rest position each frame, so shake never
            // accumulates.
            if (screen.Root) screen.Root.localPosition = screen.RootPosition + shake;
        }

        private RawImage _batteryScreen;
        private Renderer _piercerScreen;
        private MaterialPropertyBlock _screenBlock;

        private void UpdatePiercer()
        {
            // A screen to draw on is required, and so is the full texture as the default frame.
            if (!_batteryScreen && !_piercerScreen || !_batteryFull) return;

            Texture2D frame = _batteryFull;
            // The default tint is the same cyan as the attractor colour.
            Color tint = new Color(0.25f, 0.906f, 1f);
            float charging = _weapons.PiercerCharge;
            // While charging, 0.3 picks frame 0, 0.7 picks frame 1, and 1 or more picks frame 2; a
            // null slot falls back to the full frame. When not charging and the beam is not ready,
            // the screen shows low in red below half beam charge and mid in yellow from half up.
            if (charging > 0f)
                frame = _batteryCharging[charging < 0.5f ? 0 : charging < 1f ? 1 : 2] ?? _batteryFull;
            else if (!_weapons.PiercerBeamReady)
            {
                if (_weapons.PiercerBeamCharge < 0.5f)
                {
                    frame = _batteryLow ?? _batteryFull;
                    tint = Color.red;
                }
                else
                {
                    frame = _batteryMid ?? _batteryFull;
                    tint = Color.yellow;
                }
            }
            // The RawImage takes precedence when both screens exist.
            if (_batteryScreen)
            {
                _batteryScreen.texture = frame;
                _batteryScreen.color = tint;
            }
            else
            {
                // Additive _TintColor, halved.
                _piercerScreen.GetPropertyBlock(_screenBlock);
                _screenBlock.SetTexture(MainTexId, frame);
                _screenBlock.SetColor(TintColorId, tint * 0.5f);
                _piercerScreen.SetPropertyBlock(_screenBlock);
            }
        }

        private void UpdateCoinPanels()
        {
            if (!_coins) return;
            float charges = _coins.Charges;
            // Each panel fills with its share of the charges; partial ones read red.
            for (int i = 0; i < _coinPanels.Count; i++)
            {
                var panel = _coinPanels[i];
                if (!panel.Image) continue;
                // With 1.4 charges and three panels, panel 0 fills to 1 in its charged colour,
                // panel 1 fills to 0.4 in red, and panel 2 fills to 0.
                float fill = Mathf.Clamp01(charges - i);
                panel.Image.fillAmount = fill;
                panel.Image.color = fill < 1f ? Color.red : panel.ChargedColor;
            }
        }

        private void UpdateCoreMeter()
        {
            if (!_meters.TryGetValue((int)V1WeaponManager.WeaponType.Shotgun, out var meter) || !meter.Slider)
                return;

            // Charging fills toward red; spent cores show grey; otherwise full.
            float sliderMax = meter.Slider.maxValue;
            Color target;
            // For example, CoreCharge 0.5 sets the slider to half its max and moves the fill
            // halfway from its base colour to DangerColor.
            if (_weapons.CoreCharge > 0f)
            {
                meter.Slider.value = _weapons.CoreCharge * sliderMax;
                target = Color.Lerp(meter.BaseColor, DangerColor, _weapons.CoreCharge);
            }
            else if (_weapons.CoreCharges < 1f)
            {
                // Spent cores between 0 and 1 show their partial refill in grey.
                meter.Slider.value = _weapons.CoreCharges * sliderMax;
                target = Color.gray;
            }
            else
            {
                meter.Slider.value = sliderMax;
                target = meter.BaseColor;
            }
            if (meter.Fill) meter.Fill.color = target;
        }

        /// <summary>
        /// Counts from 1 down to 0 at the blink rate and then restarts at 1. The fill is lit while
        /// the timer is at or above 0.5, so each cycle is half lit and half black.
        /// </summary>
        private float _beepTimer;

        /// <summary>Overcharge blink rate: 5 Hz, quickening with overcharge.</summary>
        public static float OverchargeBlinkRate(int overcharge) => 5f * (1f + 0.6f * overcharge);

        /// <summary>Red that darkens with overcharge, down to 0.3.</summary>
        public static Color OverchargeColor(int overcharge) =>
            new Color(Mathf.Max(0.3f, 1f - 0.2f * overcharge), 0f, 0f);

        private void UpdatePumpMeter()
        {
            if (!_meters.TryGetValue((int)V1WeaponManager.WeaponType.ShotgunPump, out var meter) || !meter.Slider)
                return;

            // Pumps fill the meter in 20-point hops; at three or more the
            // full bar blinks red at a rate that quickens with overcharge.
            int pumps = _weapons.ShotgunPumps;
            // For example, overcharge 1 gives a rate of 8, so one cycle lasts 1/8 s, and
            // OverchargeColor(1) has a red of 0.8.
            if (pumps >= 3)
            {
                int overcharge = _weapons.Overcharge;
                meter.Slider.value = meter.Slider.maxValue;
                _beepTimer = Mathf.MoveTowards(_beepTimer, 0f,
                    Time.deltaTime * OverchargeBlinkRate(overcharge));
                if (_beepTimer <= 0f) _beepTimer = 1f;
                if (meter.Fill)
                    meter.Fill.color = _beepTimer >= 0.5f
                        ? OverchargeColor(overcharge) : Color.black;
                return;
            }
            // The timer is reset so a fresh overcharge starts on the lit half of its cycle.
            _beepTimer = 0f;
            // Below three pumps, 1 pump gives value 20 with a half blend to DangerColor, and 2
            // pumps give 40 with full DangerColor, since Color.Lerp clamps at 1.
            int display = Mathf.Min(pumps, 3);
            meter.Slider.value = display * 20f;
            if (meter.Fill)
                meter.Fill.color = Color.Lerp(meter.BaseColor, DangerColor, display / 2f);
        }

        private void UpdateNailgun(V1WeaponManager.WeaponType variant, float heat, float charges,
            string ammo, Color variantColor)
        {
            // Screens exist only for the variants Init found a part for.
            if (!_nailgunScreens.TryGetValue((int)variant, out var screen)) return;

            // Spin speed is read from the nailgun each frame; the _nailgun check in LateUpdate
            // runs before every call that reaches here.
            foreach (var (root, sign) in screen.Spinners)
                if (root) root.Rotate(Vector3.up, sign * _nailgun.SpinSpeed * Time.deltaTime,
                    Space.Self);

            // Barrel glow scales with heat.
            Color glow = new Color(0.5f, 0.5f, 0.5f, 0.5f) * heat;
            // The multiply scales alpha as well, so heat 0 gives a fully clear tint and heat 1
            // gives 0.5 in every channel.
            foreach (var barrel in screen.Barrels)
            {
                if (!barrel) continue;
                barrel.GetPropertyBlock(_heatBlock);
                _heatBlock.SetColor(TintColorId, glow);
                barrel.SetPropertyBlock(_heatBlock);
            }

            if (screen.Ammo)
            {
                // Null ammo clears the text rather than leaving the last count on screen.
                screen.Ammo.text = ammo ?? "";
                screen.Ammo.color = variantColor;
            }
            for (int i = 0; i < screen.Bars.Count; i++)
            {
                var bar = screen.Bars[i];
                if (!bar) continue;
                // Bars fill like the coin panels, but only whole bars take the variant colour;
                // partial ones stay grey.
                float fill = Mathf.Clamp01(charges - i);
                bar.fillAmount = fill;
                bar.color = fill >= 1f ? variantColor : NailgunEmptyColor;
            }
            if (_meters.TryGetValue((int)variant, out var meter) && meter.Slider)
            {
                // Mathf.Lerp clamps heat to 0..1, so the slider stays in range; heat 0.5 lands
                // midway.
                meter.Slider.value = Mathf.Lerp(meter.Slider.minValue, meter.Slider.maxValue, heat);
                if (meter.Background) meter.Background.color = Color.Lerp(NailgunEmptyColor, NailgunHeatColor, heat);
            }
        }

        private void UpdateRailcannon(bool inHand)
        {
            var rig = _railcannonScreen;
            // Needs the railcannon part found by Init and a V1Railcannon on the body.
            if (rig == null || !_railcannon || !rig.Root) return;
            bool ready = _railcannon.IsReady;
            // The cannon jitters only while in hand and ready; otherwise the root snaps back to
            // its rest position.
            rig.Root.localPosition = inHand && ready
                ? rig.RootPosition + new Vector3(
                      Random.Range(-RailcannonShake, RailcannonShake),
                      Random.Range(-RailcannonShake, RailcannonShake),
                      Random.Range(-RailcannonShake, RailcannonShake))
                : rig.RootPosition;
            // SetActive is called only when the wanted state differs from the current one.
            if (rig.FullCharge && rig.FullCharge.activeSelf != (inHand && ready))
                rig.FullCharge.SetActive(inHand && ready);
            // Glow only updates in hand.
            if (!inHand) return;
            float charge = _railcannon.Charge;
            // Before the cannon is ready, the glow is charge over 5; for example, charge 2.5 gives
            // 0.5.
            float brightness = ready ? 1f : charge / 5f;
            foreach (var (renderer, material) in rig.Body)
                SetGlow(renderer, material, brightness);
            foreach (var (renderer, material) in rig.Emissive)
            {
                if (!renderer) continue;
                // The material index selects that sub-mesh's block, so the renderer's other slots
                // keep their own values.
                renderer.GetPropertyBlock(_heatBlock, material);
                _heatBlock.SetColor(EmColorId, V1Electricity.ElectricColor * brightness);
                renderer.SetPropertyBlock(_heatBlock, material);
            }
            for (int i = 0; i < rig.Pips.Count; i++)
            {
                // Ready lights every pip at full; charging fills them in order.
                float pip = ready || charge > i + 1f ? 1f : Mathf.Clamp01(charge - i);
                SetGlow(rig.Pips[i].renderer, rig.Pips[i].material, pip);
            }
        }

        /// <summary>Shotgun heat-sink glow: full until the release delay
        /// after a shot, then cooling; attack speed speeds both up.</summary>
        private void UpdateShellHeat()
        {
            // With no heat-sink slots there is nothing to do, and the weapon manager is not read.
            if (_shellHeat.Count == 0) return;
            // Attack speed is floored at 0.1, and defaults to 1 when there is no body.
            float drive = _body ? Mathf.Max(0.1f, _body.attackSpeed) : 1f;
            float elapsed = (Time.time - _weapons.LastShotgunShot) * drive;
            // For example, with attack speed 2 and 0.3 s since the shot, elapsed is 0.6, which is
            // past the delay, so heat is 1 - (0.6 - 0.386) * 2.5, about 0.47.
            float heat = elapsed < ShellReleaseDelay ? 1f
                : Mathf.Clamp01(1f - (elapsed - ShellReleaseDelay) * ShellCoolRate);
            var color = ShellHeatColor * 0.5f; // additive _TintColor convention
            // The multiply above also halved alpha; it is replaced so that opacity follows heat,
            // from 0.5 down to 0.
            color.a = 0.5f * heat;
            foreach (var (renderer, material) in _shellHeat)
            {
                // Renderers that are not active in the hierarchy are skipped.
                if (!renderer || !renderer.gameObject.activeInHierarchy) continue;
                renderer.GetPropertyBlock(_heatBlock, material);
                _heatBlock.SetColor(TintColorId, color);
                renderer.SetPropertyBlock(_heatBlock, material);
            }
        }

        /// <summary>Additive _TintColor at half intensity.</summary>
        private void SetGlow(Renderer renderer, int material, float intensity)
        {
            if (!renderer) return;
            renderer.GetPropertyBlock(_heatBlock, material);
            // For example, intensity 0.5 gives a quarter of the electric colour, and the alpha set
            // below is 0.25.
            var color = V1Electricity.ElectricColor * 0.5f * intensity;
            color.a = 0.5f * intensity;
            _heatBlock.SetColor(TintColorId, color);
            renderer.SetPropertyBlock(_heatBlock, material);
        }

        /// <summary>Weights the animator's second layer, if it has one.</summary>
        private void SetNailgunSteadiness(V1WeaponManager.WeaponType variant, float weight)
        {
            if (!_nailgunScreens.TryGetValue((int)variant, out var screen) || !screen.Animator) return;
            // Without a second layer, the weight is not applied.
            if (screen.Animator.layerCount > 1) screen.Animator.SetLayerWeight(1, weight);
        }

        private static Transform FindDeep(Transform root, string name)
        {
            // Inactive objects and the root itself are searched too. The first match in hierarchy
            // order wins, so a repeated name resolves to the earliest one.
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
                if (transform.name == name) return transform;
            return null;
        }
    }
}
