/*
 * Holds a static table of terminal categories with their variants, descriptions and prices, and
 * answers lookups against it by weapon type. TryFind is the shared search: Price and IsForSale
 * both go through it to choose either a variant's base price or its alternate price, and then
 * scale or filter that price. Init overwrites the railgun variant's price from the config and
 * registers its icon with the terminal UI. Because Variant objects are mutable, that write is seen
 * by every later lookup. A base price of Starting or Unavailable means the variant is never priced
 * or sold.
 */
using System.Globalization;
using R2API;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using WeaponType = UltrakillV1.Components.V1WeaponManager.WeaponType;

namespace UltrakillV1.Components
{
    // What's sold in a V1 terminal, and for how much. A variant with a price of
    // -1 is a stub: kept here so the terminal UI shows it with an explanation,
    // but not selectable until it exists.
    public static class V1TerminalCatalog
    {
        /// <summary>
        /// Name and Info describe the category as a whole, and Info carries rich-text colour tags
        /// built from Red4343 and End.
        /// </summary>
        public sealed class Category
        {
            public string Name;
            public string Info;
            public Variant[] Variants;
        }
        /// <summary>
        /// Weapon is null for arms and for stub entries, and V1Loadout.Cycle refuses any variant
        /// without one.
        /// </summary>
        public sealed class Variant
        {
            public string Name;
            public string Sprite;
            public Color Color;
            public WeaponType? Weapon;
            /// <summary>
            /// Starting (0) and Unavailable (-1) both fall at or below zero, which Price and
            /// IsForSale treat as not for sale.
            /// </summary>
            public int BasePrice;
            // The variant's second weapon, carried alongside or instead of the first.
            public WeaponType? Alternate;
            public string AlternateSprite;
            /// <summary>
            /// Price reads this instead of BasePrice when TryFind matched the weapon through
            /// Alternate.
            /// </summary>
            public int AlternateBasePrice;
            public string Description;
            /// <summary>
            /// Marks the Arms entries; none of them names a Weapon, so they have no carry state and
            /// no price.
            /// </summary>
            public bool IsArm;
            /// <summary>
            /// Tests only against -1, so a Starting variant at 0 counts as implemented even though
            /// it is never sold.
            /// </summary>
            public bool Implemented => BasePrice != Unavailable;
        }

        public static readonly Color Blue = new Color(0.25f, 0.91f, 1f);
        public static readonly Color Green = new Color(0.27f, 1f, 0.27f);
        public static readonly Color Red = new Color(1f, 0.24f, 0.24f);
        public static readonly Color Gold = new Color(1f, 0.88f, 0.24f);
        /// <summary>
        /// A zero price: Price returns 0 and IsForSale returns false for it, the same outcome as
        /// Unavailable, while Implemented still counts it.
        /// </summary>
        public const int Starting = 0;
        public const int Unavailable = -1;
        /// <summary>
        /// Opening tag paired with End in the Info texts; the Description strings write the same
        /// tag inline.
        /// </summary>
        private const string Red4343 = "<color=#FF4343>";
        /// <summary>
        /// Sprite key under which Init registers the railgun icon, so a variant can name it in its
        /// Sprite field.
        /// </summary>
        public const string RailgunSprite = "ror2:RailgunnerFireSnipeHeavy";
        private const string End = "</color>";
        /// <summary>
        /// This order is the order TryFind searches, so if two variants named the same weapon, the
        /// earlier one would win.
        /// </summary>
        public static readonly Category[] Categories = new[]
        {
            new Category
            {
                Name = "Revolver",
                Info = Red4343 + "DATA:" + End + "\nV1's sidearm. Instant, precise shots that reach as far as the eye can see.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- The Piercer's charged beam goes through every enemy in a line.\n\n" +
                       "- Marksman coins send shots into the nearest enemies, and into each other.\n\n" +
                       "- A coin can be punched after it flashes.",
                Variants = new[]
                {
                    new Variant { Name = "PIERCER", Sprite = "SingleRevolver", Color = Blue, Weapon = WeaponType.RevolverPiercer, BasePrice = Starting,
                        Description = "<color=#FF4343>Hold</color> the secondary skill to charge a <color=#FF4343>piercing beam</color>.\n\nRequires <color=#FF4343>cooldown</color>." },
                    new Variant { Name = "MARKSMAN", Sprite = "RevolverSpecial", Color = Green, Weapon = WeaponType.RevolverMarksman, BasePrice = Starting,
                        Description = "Use the secondary skill to throw a <color=#FF4343>coin</color>.\n\nShoot an <color=#FF4343>airborne</color> coin to <color=#FF4343>deflect</color> the shot into the nearest enemy.\n\nCoins can be <color=#FF4343>chained</color>." },
                    new Variant { Name = "SHARPSHOOTER", Sprite = "RevolverSharp", Color = Red, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            },
            new Category
            {
                Name = "Shotgun",
                Info = Red4343 + "DATA:" + End + "\nA heat weapon for point-blank work. Every pellet is a real projectile.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- Close in: the closer V1 stands, the more blood it gets back.\n\n" +
                       "- Swapping weapons right after a shot skips the reload.\n\n" +
                       "- Pellets still in front of V1 can be punched for a boost.",
                Variants = new[]
                {
                    new Variant { Name = "CORE EJECT", Sprite = "Shotgun", Color = Blue, Weapon = WeaponType.Shotgun, BasePrice = 50,
                        Description = "Use the secondary skill to throw an <color=#FF4343>explosive core</color>.\n\n<color=#FF4343>Hold</color> to charge <color=#FF4343>distance</color>.\n\nShoot the core for a <color=#FF4343>bigger explosion</color>." },
                    new Variant { Name = "PUMP CHARGE", Sprite = "Shotgun1", Color = Green, Weapon = WeaponType.ShotgunPump, BasePrice = 50,
                        Description = "Use the secondary skill to <color=#FF4343>pump</color> for more power.\n\nToo many pumps will cause an <color=#FF4343>explosion</color> when fired." },
                    new Variant { Name = "SAWED-ON", Sprite = "ShotgunSaw", Color = Red, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            },
            new Category
            {
                Name = "Nailgun",
                Info = Red4343 + "DATA:" + End + "\nA rapid-fire nail thrower.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- Fire in bursts: the heat is shared by every variant.\n\n" +
                       "- Magnets gather the nails of every nailgun.",
                Variants = new[]
                {
                    new Variant { Name = "ATTRACTOR", Sprite = "Nailgun", Color = Blue, Weapon = WeaponType.Nailgun, BasePrice = 75,
                        Description = "Use the secondary skill to throw a <color=#FF4343>magnet</color> that attracts nails.\n\nMagnets stick to <color=#FF4343>surfaces</color> and <color=#FF4343>enemies</color>." },
                    new Variant { Name = "OVERHEAT", Sprite = "NailgunOverheat", Color = Green, Weapon = WeaponType.NailgunOverheat, BasePrice = 100,
                        Description = "Use the secondary skill to <color=#FF4343>release</color> all heat at once in a burst.\n\nHeatsinks recharge while not firing." },
                    new Variant { Name = "JUMPSTART", Sprite = "NailgunZapper", Color = Red, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            },
            new Category
            {
                Name = "Sawblade Launcher",
                Info = Red4343 + "DATA:" + End + "\nThe nailgun's heavy sibling: sawblades that bounce off walls and carve through enemies.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- Bounce the blades around corners.\n\n" +
                       "- A blade that bounced or orbits a magnet can be <color=#FF4343>punched</color> for double damage.",
                Variants = new[]
                {
                    new Variant { Name = "ATTRACTOR", Sprite = "SawbladeLauncher", Color = Blue, Weapon = WeaponType.SawbladeAttractor, BasePrice = 100,
                        Description = "Sawblades <color=#FF4343>bounce</color> off surfaces.\n\nUse the secondary skill to throw a <color=#FF4343>magnet</color> the blades orbit." },
                    new Variant { Name = "OVERHEAT", Sprite = "SawbladeLauncherOverheat", Color = Green, Weapon = WeaponType.SawbladeOverheat, BasePrice = 125,
                        Description = "Sawblades <color=#FF4343>bounce</color> off surfaces.\n\nUse the secondary skill to launch a burning <color=#FF4343>Super Saw</color>." }
                }
            },
            new Category
            {
                Name = "Railcannon",
                Info = Red4343 + "DATA:" + End + "\nOne devastating shot, then a long recharge.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- Line enemies up: the Electric beam pierces them all.\n\n" +
                       "- The beam can hit coins too.",
                Variants = new[]
                {
                    new Variant { Name = "ELECTRIC", Sprite = "Railcannon", Color = Blue, Weapon = WeaponType.RailcannonElectric, BasePrice = 200,
                        Description = "<color=#FF4343>Pierces</color> through <color=#FF4343>all</color> enemies.\n\nPay attention to your <color=#FF4343>positioning</color> to maximize destruction." },
                    new Variant { Name = "SCREWDRIVER", Sprite = "railcannonscrew", Color = Green, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." },
                    new Variant { Name = "MALICIOUS", Sprite = "railcannonmalicious", Color = Red, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            },
            new Category
            {
                Name = "Rocket Launcher",
                Info = Red4343 + "DATA:" + End + "\nA former industrial tool: its rockets use the target's blood to complete their reaction.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- Rockets only cause a damage-dealing explosion when hitting a living target directly. Missing on purpose launches enemies into the air, and a direct hit on an airborne enemy causes a larger, more damaging explosion.\n\n" +
                       "- Rockets frozen for longer than a second always cause that bigger explosion.\n\n" +
                       "- Rockets are pulled by the Attractor's magnets.\n\n" +
                       "- V1 is light enough to ride a frozen rocket: jump onto it.\n\n" +
                       "- Cannonballs can be punched, shot for an explosion or dropped on the ground to launch enemies.",
                Variants = new[]
                {
                    new Variant { Name = "FREEZEFRAME", Sprite = "rocketlauncher", Color = Blue, Weapon = WeaponType.RocketFreeze, BasePrice = 150,
                        Description = "Press Alt Fire to <color=#FF4343>freeze</color> rockets.\n\nFrozen rockets have a <color=#FF4343>larger blast radius</color> and will <color=#FF4343>stay frozen</color> even when switching weapons." },
                    new Variant { Name = "S.R.S. CANNON", Sprite = "rocketlaunchercannon", Color = Green, Weapon = WeaponType.RocketCannonball, BasePrice = 175,
                        Description = "Press Alt Fire to launch <color=#FF4343>cannonball</color>.\n\n<color=#FF4343>Hold</color> to charge <color=#FF4343>distance</color>.\n\nNo one knows what S.R.S. stands for." },
                    new Variant { Name = "FIRESTARTER", Sprite = "rocketlaunchergasoline", Color = Red, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            },
            new Category
            {
                Name = "Arms",
                Info = Red4343 + "DATA:" + End + "\nV1's spare arms.\n\n" +
                       Red4343 + "STRATEGY:" + End + "\n- The Feedbacker parries projectiles back where they came from, and heals V1.",
                Variants = new[]
                {
                    new Variant { Name = "FEEDBACKER", Sprite = "ArmFeedbacker", Color = Blue, IsArm = true, BasePrice = Starting,
                        Description = "Use the special skill to <color=#FF4343>punch</color>.\n\nCan <color=#FF4343>parry</color> projectiles, <color=#FF4343>coins</color> and your own <color=#FF4343>shotgun pellets</color>." },
                    new Variant { Name = "KNUCKLEBLASTER", Sprite = "ArmKnuckleblaster", Color = Red, IsArm = true, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." },
                    new Variant { Name = "WHIPLASH", Sprite = "ArmWhiplash", Color = Green, IsArm = true, BasePrice = Unavailable,
                        Description = "Not available for V1 in this world yet." }
                }
            }
        };

        /// <summary>
        /// The new price only takes effect if some variant carries WeaponType.Railgun as its Weapon
        /// or Alternate.
        /// </summary>
        public static void Init()
        {
            // The config value is floored at 1, so a zero or negative setting cannot turn the
            // variant into a stub or take it off sale.
            if (TryFind(WeaponType.Railgun, out Variant variant, out _))
                variant.BasePrice = Mathf.Max(1, ModConfig.RailgunPrice.Value);
            // Skipped when the railgun icon is absent, which leaves the sprite key unregistered.
            if (RailgunAssets.PrimaryIcon)
                V1TerminalUI.RegisterSprite(RailgunSprite, RailgunAssets.PrimaryIcon);
        }
        /// <summary>
        /// A linear scan over every category and variant that returns on the first match; no index
        /// is kept, so each Price or IsForSale call walks the whole table.
        /// </summary>
        public static bool TryFind(WeaponType weapon, out Variant variant, out bool alternate)
        {
            foreach (Category category in Categories)
            foreach (Variant v in category.Variants)
            {
                // Comparing a nullable with a value is false when the field is null, so entries
                // without a weapon never match; within each variant, Weapon is checked before
                // Alternate.
                if (v.Weapon == weapon)
                {
                    variant = v;
                    alternate = false;
                    return true;
                }
                // The alternate flag tells callers to read AlternateBasePrice instead of
                // BasePrice.
                if (v.Alternate == weapon)
                {
                    variant = v;
                    alternate = true;
                    return true;
                }
            }
            // The variant is null on failure, so callers must test the return value before
            // touching it.
            variant = null;
            alternate = false;
            return false;
        }

        // Difficulty-scaled; 0 means not for sale.
        public static uint Price(WeaponType weapon, float multiplier)
        {
            // A weapon absent from the table is priced 0, the same as one that is not for sale.
            if (!TryFind(weapon, out Variant variant, out bool alternate))
                return 0;
            int baseCost = alternate ? variant.AlternateBasePrice : variant.BasePrice;
            // Covers Starting, Unavailable and an unset AlternateBasePrice, which defaults to 0;
            // all of them return 0.
            if (baseCost <= 0)
                return 0;
            // The multiplier is clamped at 0 and the result floored at 1: a base of 50 with a
            // multiplier of 1.5 gives 75, and with a multiplier of -2 it gives max(1, round(0)) =
            // 1.
            int scaled = Mathf.Max(1, Mathf.RoundToInt(baseCost * Mathf.Max(0f, multiplier)));
            // Outside a run the multiplied cost is returned as it is; inside a run the run's
            // difficulty scaling is applied and the result floored at 1 again, so any priced
            // weapon costs at least 1.
            return (uint)Mathf.Max(1, Run.instance ? Run.instance.GetDifficultyScaledCost(scaled) : scaled);
        }
        public static bool IsForSale(WeaponType weapon)
        {
            // Uses the same positive-price test as Price, so anything for sale has a nonzero
            // price; it also requires an item for the weapon and excludes cheat-only weapons,
            // which Price does not check.
            return TryFind(weapon, out Variant variant, out bool alternate) &&
                   (alternate ? variant.AlternateBasePrice > 0 : variant.BasePrice > 0) &&
                   ModItems.ItemFor(weapon) && !ModItems.IsCheatOnly(weapon);
        }
        public static string FormatMoney(uint money)
        {
            // The invariant culture keeps the group separator a comma whatever the player's
            // locale: 1234567 becomes 1,234,567 and 0 stays 0.
            return money.ToString("#,0", CultureInfo.InvariantCulture);
        }
    }
}
