/*
 * Registers the English display text for the V1 survivor through R2API's LanguageAPI. It covers
 * the character's name, subtitle, lobby description and two outro lines, the passive, and a name
 * and description token pair for each skill variant. RegisterTokens is one straight run of Add
 * calls with no branches and no shared state, so each key resolves to its text only once the
 * method has run. The descriptions carry rich-text markup: <style=...> tags that use the game's
 * keyword styles, and colour tags closed by </color>.
 */
namespace UltrakillV1.Modules
{
    /// <summary>
    /// A static holder: nothing is instantiated, and the only member besides the method is the
    /// Prefix constant.
    /// </summary>
    public static class Tokens
    {
        /// <summary>
        /// Every key added below begins with this same text. Each key is written out in full rather
        /// than built from this constant, so changing Prefix alone leaves the registered keys as
        /// they are.
        /// </summary>
        public const string Prefix = "ULTRAKILL_V1_";

        /// <summary>
        /// Keys are plain strings matched exactly. Renaming one here detaches its text from
        /// anything that looks it up under the old name.
        /// </summary>
        public static void RegisterTokens()
        {
            // Headline tokens hold short plain text with no markup.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_NAME", "V1");
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SUBTITLE", "Supreme Machine");
            // One constant string built from literals joined with +. Each "\n\n" starts a new
            // paragraph, and a piece that continues a sentence must end in a space because the
            // join adds none. The three quote lines use the full <color=#...> tag, while the
            // feature lines use the short <#...> form; both close with </color>.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_DESCRIPTION",
                "V1 is an agile supreme machine fueled by blood.\n\n" +
                "<color=#E5C962>MANKIND IS DEAD.</color>\n" +
                "<color=#E5C962>BLOOD IS FUEL.</color>\n" +
                "<color=#E5C962>HELL IS FULL.</color>\n\n" +
                "<#8A0303>+ BLOOD SIPHON:</color> Damaging enemies at close range (<6m) showers V1 in fresh blood, restoring health.\n" +
                "<#00C0FF>+ HIGH AGILITY:</color> Triple stamina dash with invincible frames, low-friction slide, wall jump, and ground slam.\n" +
                "<#FFD700>+ ARSENAL:</color> Piercer and Marksman Revolvers to start; Shotguns, Nailguns, Sawblade Launchers, the Electric Railcannon and the Rocket Launcher drop from bosses, one variant at a time. " +
                    "Keys 1-5 pick a weapon (again for its other variant), the mouse wheel scrolls through them, Q swaps back to the last one. " +
                    "The Feedbacker arm parries projectiles.");
            // The display name for the single skin token registered here.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_DEFAULT_SKIN_NAME", "Default");
            // Paired closing lines: FLAVOR for a run that ends with V1 leaving, FAILURE for one
            // that ends with it powering down.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_OUTRO_FLAVOR", "..and so it left, searching for more fuel.");
            R2API.LanguageAPI.Add("ULTRAKILL_V1_OUTRO_FAILURE", "..and so it powered down, its plating rusted dry.");

            // Passives
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PASSIVE_NAME", "Blood is Fuel");
            // The 6 meter range, the 7.5% bonus and the 100% refill are fixed text. Nothing in
            // this method derives them, so they stay as written whatever values the healing code
            // uses. cIsHealing and cIsUtility select the game's keyword styling.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PASSIVE_DESC",
                "Dealing damage to enemies within <style=cIsHealing>6 meters</style> restores health; " +
                "killing one there restores <style=cIsHealing>7.5% max health</style> more. " +
                "Parrying projectiles with <style=cIsUtility>Feedbacker</style> restores health and stamina to <style=cIsHealing>100%</style>.");

            // Primary: Piercer revolver
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_PIERCER_NAME", "Revolver: Piercer");
            // Damage is written in the game's convention, as a percent of base damage, so 250%
            // reads as 2.5 times base.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_PIERCER_DESC",
                "Fire a precise hitscan bullet for <style=cIsDamage>250% damage</style>.");

            // Secondary: Piercer beam
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_PIERCER_NAME", "Piercer: Charged Beam");
            // The charged beam's 750% is three times the 250% of the primary shot above.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_PIERCER_DESC",
                "Hold to charge, release to fire a beam that <style=cIsDamage>pierces all enemies</style> for <style=cIsDamage>750% damage</style>. Releasing early cancels the charge.");

            // Secondary: Marksman coin toss
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_COIN_NAME", "Marksman: Coin Toss");
            // This key carries the same text as the plain COIN_NAME key, so either token shows the
            // same name.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_COIN_NAME_ALT", "Marksman: Coin Toss");
            // Worked reading: the base ricochet is a 500% crit, plus 250% for each further coin. A
            // shot bouncing through three coins therefore reads as 500 + 2 × 250 = 1000%.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_COIN_DESC",
                "Fling a coin. Shot, it ricochets into the nearest enemy's weak point for a " +
                "<style=cIsDamage>500% crit</style>, <style=cIsDamage>+250%</style> for every other coin the shot bounces through. " +
                "Shot while it <style=cIsHealth>flashes red</style> or once charged, it <style=cIsDamage>splits</style> in two. " +
                "Charged beams bounce off it and keep piercing. Punch it into an enemy to <style=cIsDamage>empower</style> it. " +
                "Enemy beams that cross it are <style=cIsUtility>deflected back</style>.");

            // Shotgun
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_SHOTGUN_NAME", "Shotgun: Pellet Spread");
            // One token describes both the default spread and the Pump Charge pellet counts, 10,
            // 16 and 24 for 0, 1 and 2 pumps. A third pump trades 50% health for a 600% explosion.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_SHOTGUN_DESC",
                "Fire <style=cIsDamage>12 pellets for 60% damage</style> each, plus a point-blank blast for <style=cIsDamage>240%</style> on everything right in front. " +
                "Pump Charge: <style=cIsDamage>10 / 16 / 24 pellets</style> with 0 / 1 / 2 pumps; a third pump makes the shotgun <style=cIsHealth>explode</style> for <style=cIsDamage>600% damage</style>, costing you <style=cIsHealth>50% health</style>.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_SHOTGUN_NAME", "Shotgun: Core Eject");
            // A super explosion doubles the 600% core, so the text implies 1200% and twice the
            // radius.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_SHOTGUN_DESC",
                "Hold to charge, release to eject an explosive core that detonates on impact for <style=cIsDamage>600% damage</style>. " +
                "Shoot it with the revolver for a <style=cIsDamage>super explosion</style> (2x damage and radius); punch it for a <style=cIsUtility>Projectile Boost</style>. " +
                "Explosions hurt you too. 1 s cooldown; Backup Magazines store extra cores.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_PUMP_NAME", "Pump Charge: Pump");
            // Worked reading of the overcharge: two Backup Magazines allow two pumps past the
            // third. That adds +100% damage and +50% radius to the explosion.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_PUMP_DESC",
                "Pump the shotgun (up to 3) to fire more pellets with a wider spread. " +
                "A third pump arms it: the next shot <style=cIsHealth>explodes</style> in your hands. " +
                "Each Backup Magazine allows one more pump past that, <style=cIsDamage>overcharging</style> the explosion: +50% damage and +25% radius per pump.");

            // Nailgun
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_NAILGUN_NAME", "Attractor Nailgun");
            // At 25 nails a second and 26% each, continuous fire reads as 650% per second. The 100
            // nails last 4 s of held fire before the refill matters.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_NAILGUN_DESC",
                "Hold to spray <style=cIsDamage>25 nails a second</style> for <style=cIsDamage>26% damage</style> each, from 100 nails that refill while you hold fire. Nails stick in enemies.");
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_NAILGUN_OVERHEAT_NAME", "Overheat Nailgun");
            // The Overheat primary, at 24% per nail against the Attractor's 26%.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_NAILGUN_OVERHEAT_DESC",
                "Hold to spray nails for <style=cIsDamage>24% damage</style> each. The gun heats up as it fires and slows down past half heat.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_NAILGUN_OVERHEAT_NAME", "Overheat Nailgun: Heat Sink");
            // This secondary pairs with the Overheat nailgun: 2 heat sinks that refill slowly.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_NAILGUN_OVERHEAT_DESC",
                "Vent a heat sink (2, refilling slowly) to dump all the heat as a much faster, " +
                "wider stream of <style=cIsDamage>burning</style> nails that fires on its own.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_NAILGUN_NAME", "Attractor Nailgun: Magnet");
            // This secondary pairs with the Attractor nailgun. Worked reading of the nail bomb:
            // ten stuck nails at 26% each combine to 260%, so each enemy takes 130%.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_NAILGUN_DESC",
                "Throw a magnet (3 charges) that sticks to walls and enemies. " +
                "Nails near it swarm around it and enemies full of nails are dragged in. " +
                "When it breaks - after 12 s or <style=cIsDamage>overloaded</style> - its nails explode outward as a <style=cIsDamage>nail bomb</style> " +
                "that hits each enemy for half the nails' damage combined.");

            // Sawblade launcher
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_SAWBLADE_NAME", "Sawblade Launcher");
            // A single token covers both sawblade variants: Attractor saws at 188%, Overheat saws
            // at 150%. A punched bounced saw doubles these to 376% and 300%.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_SAWBLADE_DESC",
                "Hold to launch sawblades that cut through enemies and bounce off walls. " +
                "Attractor: 10 saws (refilling while you hold fire) for <style=cIsDamage>188% damage</style> per enemy, more against small enemies; magnets make them orbit. " +
                "Overheat: endless saws for <style=cIsDamage>150%</style>, slowing down and spreading as the launcher heats up. " +
                "Punch a bounced saw for <style=cIsDamage>double damage</style>.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_SUPERSAW_NAME", "Overheat Sawblade: Super Saw");
            // At 250% a grind and up to 3 grinds, one enemy can take up to 750% from a single
            // Super Saw.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_SUPERSAW_DESC",
                "Spend the heat sink to launch one <style=cIsDamage>burning</style> saw that stops on every enemy it meets " +
                "and grinds it up to 3 times (with the heat) for <style=cIsDamage>250%</style> a hit.");

            // Electric Railcannon
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_RAILCANNON_NAME", "Electric Railcannon");
            // The 2000% beam and the 500% lightning arcs are separate figures. The arcs reach only
            // grounded enemies near an electrified one.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_RAILCANNON_DESC",
                "When fully charged, fire a piercing electric beam for <style=cIsDamage>2000% damage</style> to every enemy on its path; it recharges in 16 s. " +
                "It breaks magnets and detonates cores as <style=cIsDamage>super explosions</style>; " +
                "a coin redirects the whole beam. Enemies with nails or magnets in them are " +
                "<style=cIsDamage>electrified</style>: lightning arcs to every grounded enemy nearby for <style=cIsDamage>500% damage</style>.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_RAILCANNON_NAME", "Electric Railcannon: Zoom");
            // The shortest description here: the secondary only zooms and lists no damage.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_RAILCANNON_DESC", "Hold to zoom in.");

            // Railgun
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_RAILGUN_NAME", "Railgun");
            // Worked reading of the halving: the first enemy takes 1000%, the second 500%, the
            // third 250%. A boosted round adds 500% on top.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_RAILGUN_DESC",
                "Fire a piercing round for <style=cIsDamage>1000% damage</style>, halved by each enemy it goes through. " +
                "<style=cIsDamage>Weak points</style> are always <style=cIsDamage>critical hits</style>. " +
                "Every shot needs a <style=cIsUtility>reload</style>: press the primary in the window to end it early and " +
                "<style=cIsDamage>boost</style> the next round (+500%). Fires from the hip or at any moment while aiming. " +
                "Coins redirect the round into weak points.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_RAILGUN_NAME", "Railgun: Scope");
            // Backup Magazines extend the shots fired before a reload, and the reload waits until
            // aiming stops.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_RAILGUN_DESC",
                "Hold to aim down the sights: the view zooms in and enemy <style=cIsDamage>weak points</style> are revealed. " +
                "Backup Magazines add shots before the reload, which starts once you stop aiming.");

            // Rocket launcher
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_ROCKET_NAME", "Rocket Launcher");
            // A direct hit is 600%, and a super explosion on an airborne target reads as 1200%. A
            // wall hit deals no damage and only launches.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_PRIMARY_ROCKET_DESC",
                "Fire a rocket every second. It explodes for <style=cIsDamage>600% damage</style> only on a <style=cIsDamage>direct hit</style>; " +
                "a direct hit on an airborne enemy makes a <style=cIsDamage>super explosion</style> (2x damage and radius). " +
                "Hitting a wall makes a harmless blast that launches enemies - and you, for a <style=cIsUtility>rocket jump</style>. " +
                "Shoot a rocket or hit it with a coin for a bigger blast; magnets pull rockets.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_ROCKET_FREEZE_NAME", "Freezeframe: Freeze");
            // The freeze lasts up to 5 s and refills while the rockets move. The super explosion
            // is guaranteed once a rocket has stayed frozen for a second.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_ROCKET_FREEZE_DESC",
                "Freeze your rockets in mid-air, for up to <style=cIsUtility>5 s</style> (it refills while they move); press again to release them. " +
                "Frozen rockets have a <style=cIsDamage>larger blast</style>, after a second they always make a <style=cIsDamage>super explosion</style>, " +
                "and V1 can <style=cIsUtility>ride</style> one by falling onto it.");

            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_ROCKET_CANNONBALL_NAME", "S.R.S. Cannon: Cannonball");
            // The cannonball has an 8 s recharge and deals up to 1250%. Punching, shooting and
            // grounding it each give a different outcome.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SECONDARY_ROCKET_CANNONBALL_DESC",
                "Hold to charge, release to fire a heavy cannonball (8 s recharge) that hits enemies for up to " +
                "<style=cIsDamage>1250% damage</style>, bouncing off a live one. Punch it to send it straight and harder, " +
                "shoot it for a <style=cIsDamage>big explosion</style>, or drop it on the ground to <style=cIsUtility>launch</style> nearby enemies.");

            // Utility
            R2API.LanguageAPI.Add("ULTRAKILL_V1_UTILITY_DASH_NAME", "Dash & Slide");
            // Worked reading of stamina: with two Hardlight Afterburners the bar count is 3 + 3 +
            // 1 = 7. The ground slam scales from 200% to 600% with fall length.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_UTILITY_DASH_DESC",
                "Spend 1 stamina bar (3 max, +3 with Hardlight Afterburner and +1 per extra one, recharging over time) to dash with <style=cIsUtility>invulnerability</style>. " +
                "V1 does not sprint: hold <style=cIsUtility>Sprint</style> on the ground to <style=cIsUtility>slide</style>, press it in the air to <style=cIsDamage>ground slam</style>: a shockwave for <style=cIsDamage>200-600% damage</style>, stronger the longer the fall. " +
                "Sprint-speed items make the dash go further.");

            // Special: Feedbacker punch
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SPECIAL_PUNCH_NAME", "Feedbacker");
            // The punch deals 350% and holds 2 charges. A parry reflects for 250% critical damage
            // and refills health and stamina.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_SPECIAL_PUNCH_DESC",
                "Punch for <style=cIsDamage>350% damage</style>. Holds <style=cIsUtility>2 charges</style>, refilled quickly. " +
                "Punching an enemy projectile <style=cIsUtility>PARRIES</style> it: it is reflected for <style=cIsDamage>250% critical damage</style>, its shooter freezes, " +
                "and V1 refills <style=cIsHealing>health and stamina</style>. Punching your own projectiles boosts them; punching a coin sends it flying into enemies.");

            // Utility: weapon cycling
            R2API.LanguageAPI.Add("ULTRAKILL_V1_WEAPON_CYCLE_NAME", "Cycle Weapon");
            // The controls named here match those given in the main description's arsenal line.
            R2API.LanguageAPI.Add("ULTRAKILL_V1_WEAPON_CYCLE_DESC", "Q swaps back to the last weapon or variant; keys 1-5 and the mouse wheel select the others.");
        }
    }
}
