/*
 * Collects the game's static helpers: lookups from enum values to sprite names, labels and
 * descriptions; balance formulas for raid loot and duration, upgrade and reset costs, sacrifice
 * energy, and mutation and RAD benefits; text formatting for spelled-out numbers, Roman numerals,
 * durations and NGUI colour markup; and a comparison of two save states. Most formulas read the
 * shared GameState held in g, and some also read singleton controllers such as
 * PopulationController and PowersController. g must be assigned before any method that reads it is
 * called. MutationBenefitDescription, AppendTotalBenefit and FormatSecondsAsTimeString all write
 * into the one shared StringBuilder, so each result has to be turned into a string before another
 * of them runs.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;
using System.Linq;
using System.Text;

/// <summary>
/// Utils.
/// </summary>
public static class SBUtils
{
    /// <summary>
    /// Shared game state that most formulas read and UpgradePopulationLimit writes; it stays null
    /// until assigned from outside, and every method that dereferences it throws
    /// NullReferenceException before then.
    /// </summary>
    public static GameState g;
    /// <summary>
    /// One builder reused by the text-building methods; each of them sets Length to 0 before
    /// writing, so text left over from an earlier call never carries into the next result.
    /// </summary>
    private static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    /// <summary>
    /// Indexed directly by value for 0 to 19, and by the units digit for larger numbers.
    /// </summary>
    static string[] ones = new string[] { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
    /// <summary>
    /// Indexed by the tens digit; numbers under 20 never reach this table, so its first two entries
    /// are never read by ToWords.
    /// </summary>
    static string[] tens = new string[] { "zero", "ten", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
    /// <summary>
    /// Index 0 is used only for 100 to 999; index k above 0 names 1000 to the power k. An int tops
    /// out a little above two billion, so index 3 is the highest one ToWords can reach.
    /// </summary>
    static string[] thous = new string[] { "hundred", "thousand", "million", "billion", "trillion", "quadrillion" };

    /// <summary>
    /// Converts the number to words.
    /// </summary>
    /// <returns>The number to words.</returns>
    /// <param name="number">Number.</param>
    public static string ToWords(int number, string appendScale = "")
    {
        // Recursive: numbers under 100 are spelled directly and larger ones are split into a
        // leading part and a remainder, and each part is spelled by a further call.
        string words = "";

        // Numbers under 100 are handled without recursion.
        if (number < 100)
        {
            if (number < 20)
            {
                // Values 0 to 19 have their own words, so 13 gives "thirteen" and not a tens form.
                words = ones[number];
            }
            else
            {
                // 47 takes tens[4] = "forty" here, and the remainder 7 then adds "-seven", giving
                // "forty-seven"; 40 stays "forty" because its remainder is zero.
                words = tens[number / 10];
                if ((number % 10) > 0)
                {
                    words += "-" + ones[number % 10];
                }
            }
        }
        else
        {
            int place = 0;
            string scale = string.Empty;
            if (number < 1000)
            {
                // Hundreds use place 100 and the word from thous[0], so 345 becomes ToWords(3,
                // "hundred") followed by ToWords(45).
                place = 100;
                scale = thous[0];
            }
            else
            {
                // The base-1000 logarithm, cut down to an integer, picks the largest scale the
                // number reaches: 1,500,000 gives about 2.06, so log is 2 and the scale is
                // "million".
                int log = (int)Math.Log(number, 1000);

                // place is the value of one unit at that scale, and it divides the number into a
                // leading count and a remainder.
                place = (int)Math.Pow(1000, log);
                scale = thous[log];
            }

            // Splits the number at the largest scale it reaches and recurses on both halves. For
            // 2345: log is 1, place is 1000, giving "two thousand" plus ToWords(345) = "three
            // hundred forty-five". For an exact multiple such as 2000, the zero remainder is left
            // out.
            words = string.Format("{0} {1}", ToWords(number / place, scale), (number % place) > 0 ? ToWords(number % place) : "").Trim();
        }
        // appendScale is the scale word passed in by the recursive call, so ToWords(2, "thousand")
        // returns "two thousand". Trim removes the trailing space when no scale was passed.
        return (words + " " + appendScale).Trim();
    }

    /// <summary>
    /// Turns the mouse position into a 0 to 1 fraction of the screen, clamped so a pointer outside
    /// the window sits on the nearest edge, and then maps that fraction through the current NGUI
    /// camera's viewport back to its screen coordinates.
    /// </summary>
    public static Vector2 MouseWorldPosition()
    {
        Vector2 mousePos = Input.mousePosition;
        mousePos.x = Mathf.Clamp01(mousePos.x / Screen.width);
        mousePos.y = Mathf.Clamp01(mousePos.y / Screen.height);
        return UICamera.currentCamera.ViewportToScreenPoint(mousePos);
    }

    /// <summary>
    /// Converts the current mouse position into the local coordinates of relativeTo's parent, or of
    /// relativeTo itself when it has no parent, by way of the current NGUI camera's world point.
    /// </summary>
    public static Vector2 ScreenToParentPixels(Transform relativeTo)
    {
        var mousePosition = Input.mousePosition;
        var layer = relativeTo.gameObject.layer;
        // Measuring in the parent's space gives coordinates comparable to the object's own
        // localPosition.
        if (relativeTo.parent != null) relativeTo = relativeTo.parent;

        Vector3 worldPoint = UICamera.currentCamera.ScreenToWorldPoint(mousePosition);
        return (relativeTo != null)
            ? relativeTo.InverseTransformPoint(worldPoint)
            : worldPoint;
    }

    /// <summary>
    /// Each species step triples stats: species ID 1 gives 3^0 = 1, ID 2 gives 3 and ID 3 gives 9.
    /// The power is computed in float by Mathf.Pow and then widened to double.
    /// </summary>
    public static double StatMultiplierForSpecies(Species s)
    {
        return Mathf.Pow(3, (int)s.SpeciesID - 1);
    }

    /// <summary>
    /// Extension on the research reward enum; a type with no case here logs a warning and returns
    /// an empty sprite name.
    /// </summary>
    public static string SpriteNameForResearchType(this RESEARCH_REWARD_TYPE type)
    {
        switch (type)
        {
            case RESEARCH_REWARD_TYPE.ATTACK_POWER:
                return "Sword";
            case RESEARCH_REWARD_TYPE.ATTACK_SPEED:
                return "attack speed icon";
            case RESEARCH_REWARD_TYPE.BREED_SPEED:
                return "Population Icon";
            case RESEARCH_REWARD_TYPE.COOKIE_PRODUCTION:
                return "Awesome Biscuit";
            case RESEARCH_REWARD_TYPE.ENERGY_REGEN_RATE:
                return "energy recharge";
            case RESEARCH_REWARD_TYPE.ENERGY_STORE:
                return "Blue Bolt";
            case RESEARCH_REWARD_TYPE.HP_INCREASE:
                return "Health";
            case RESEARCH_REWARD_TYPE.XP_GAIN:
                return "Shield Icon";
            case RESEARCH_REWARD_TYPE.INSPIRE:
                return "boxing glove";
        }

        Debug.LogWarning("no mapping for research type > icon");
        return string.Empty;
    }

    /// <summary>
    /// a raid consists of a medium from , a candy medium, a MP medium, a Potion medium, or a slurpies medium; these reward lists are weighted separately
    /// </summary>
    /// <param name="raidType"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public static int[] LootRangeForRaid(RAID_TYPE raidType, RAID_DURATION duration)
    {
        // Returns a two-element array of the low and high loot counts for the raid type and
        // duration; for example, a long candy raid gives {15, 25}.
        switch (raidType)
        {
            case RAID_TYPE.BUILDINGS:
                switch (duration)
                {
                    case RAID_DURATION.SHORT:
                        return new int[] { 1, 4 };
                    case RAID_DURATION.MEDIUM:
                        return new int[] { 2, 5 };
                    case RAID_DURATION.LONG:
                        return new int[] { 3, 6 };
                }
                // A duration with no case breaks out here and falls through to the zero array at
                // the end.
                break;
            case RAID_TYPE.CANDY:
                switch (duration)
                {
                    case RAID_DURATION.SHORT:
                        return new int[] { 5, 10 };
                    case RAID_DURATION.MEDIUM:
                        return new int[] { 10, 15 };
                    case RAID_DURATION.LONG:
                        return new int[] { 15, 25 };
                }
                break;
            case RAID_TYPE.MUTATION_POINTS:
                switch (duration)
                {
                    case RAID_DURATION.SHORT:
                        return new int[] { 1, 1 };
                    case RAID_DURATION.MEDIUM:
                        return new int[] { 1, 2 };
                    case RAID_DURATION.LONG:
                        return new int[] { 1, 3 };
                }
                break;
            case RAID_TYPE.POTIONS:
                switch (duration)
                {
                    case RAID_DURATION.SHORT:
                        return new int[] { 1, 1 };
                    case RAID_DURATION.MEDIUM:
                        return new int[] { 1, 2 };
                    case RAID_DURATION.LONG:
                        return new int[] { 1, 3 };
                }
                break;
            case RAID_TYPE.SLURPIES:
                switch (duration)
                {
                    case RAID_DURATION.SHORT:
                        return new int[] { 1, 2 };
                    case RAID_DURATION.MEDIUM:
                        return new int[] { 2, 3 };
                    case RAID_DURATION.LONG:
                        return new int[] { 2, 4 };
                }
                break;
        }

        // Pairs that are not mapped come back as {0, 0}, since new int[2] is filled with zeros.
        return new int[2];
    }

    /// <summary>
    /// Returns a raid length in seconds: 3, 6 or 12 hours, cut to 75% while the battle plans
    /// artifact is activated. A short raid is 10800 seconds, or 8100 with the artifact. Any other
    /// duration gives int.MaxValue.
    /// </summary>
    public static int RaidTimeForDuration(RAID_DURATION duration)
    {
        List<ArtifactItem> le = g.ArtifactItems;
        // Find is called on the result without a check, so g.ArtifactItems is expected to hold a
        // BATTLE_PLANS entry.
        float artifactTrim = le.Find(i => i.ArtifactType == ARTIFACT_TYPE.BATTLE_PLANS).ArtifactState != ARTIFACT_STATE.ACTIVATED ? 1 : .75f;

        switch (duration)
        {
            case RAID_DURATION.SHORT:
                return (int)(3600 * 3 * artifactTrim);
            case RAID_DURATION.MEDIUM:
                return (int)(3600 * 6 * artifactTrim);
            case RAID_DURATION.LONG:
                return (int)(3600 * 12 * artifactTrim);

        }

        return int.MaxValue;
    }

    /// <summary>
    /// Refunds half of what the activated artifacts cost, adding up NextArtifactActivationCost for
    /// 0 up to the count minus one. With 3 activated the costs are 50 + 100 + 150 = 300, so the
    /// refund is 150.
    /// </summary>
    public static int ArtifactSlurpyResetRefund()
    {
        int slurpieCost = 0;
        List<ArtifactItem> le = g.ArtifactItems;
        int artifactsFound = le.FindAll(a => a.ArtifactState == ARTIFACT_STATE.ACTIVATED).Count;

        for (int i = 0; i < artifactsFound; i++)
        {
            slurpieCost += NextArtifactActivationCost(i);
        }

        // The total is 50 times a triangular number, which is always a multiple of 25 times an
        // even product, so halving it with integer division never drops a remainder.
        return slurpieCost / 2;
    }

    /// <summary>
    /// found is how many artifacts are already activated, so the first activation costs 50, the
    /// second 100, and each later one 50 more.
    /// </summary>
    public static int NextArtifactActivationCost(int found)
    {
        return 50 * (found + 1);
    }

    /// <summary>
    /// Maps a screen to the creature role it manages; screens with no case here give UNKNOWN.
    /// </summary>
    public static CREATURE_ROLE RoleForGameScreen(GAME_SCREEN screen)
    {
        switch (screen)
        {
            case GAME_SCREEN.BREEDING_SCREEN:
                return CREATURE_ROLE.UNASSIGNED;
            case GAME_SCREEN.PRODUCTION_SCREEN:
                return CREATURE_ROLE.COOKIE_PRODUCTION;
            case GAME_SCREEN.WARFARE_SCREEN:
                return CREATURE_ROLE.SOLDIER;
            case GAME_SCREEN.RESEARCH_SCREEN:
                return CREATURE_ROLE.RESEARCH;
        }

        return CREATURE_ROLE.UNKNOWN;
    }

    /// <summary>
    /// Raises the limit that CurrentPopulationLimitForRole reads for the same role, so the next
    /// CookieUpgradeCost call for that role prices the raised limit. Any other role logs a warning
    /// and changes nothing.
    /// </summary>
    public static void UpgradePopulationLimit(CREATURE_ROLE upgradeContext, int qtyUpgraded)
    {
        switch (upgradeContext)
        {
            case CREATURE_ROLE.UNASSIGNED:
                g.PopulationLimit += qtyUpgraded;
                break;
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                g.CookieProductionLimit += qtyUpgraded;
                break;
            case CREATURE_ROLE.RESEARCH:
                g.ResearchPopulationLimit += qtyUpgraded;
                break;
            case CREATURE_ROLE.SOLDIER:
                g.SoldierPopulationLimit += qtyUpgraded;
                break;
            default:
                Debug.LogWarning("Unknown upgrade context");
                break;
        }
    }

    /// <summary>
    /// Maps an artifact to its sprite name; an unmapped type logs a warning and returns an empty
    /// string.
    /// </summary>
    public static string SpriteNameForArtifactType(ARTIFACT_TYPE type)
    {
        switch (type)
        {
            case ARTIFACT_TYPE.CUP_OF_GAINZ:
                return "cup of gainz";
            case ARTIFACT_TYPE.BAG_OF_COLLECTING:
                return "bag of collecting";
            case ARTIFACT_TYPE.DINNER_BELL:
                return "dinner bell";
            case ARTIFACT_TYPE.BATTLE_PLANS:
                return "battle plans";
            case ARTIFACT_TYPE.HORN_OF_REJUVENATION:
                return "horn of rejuvenation";
            case ARTIFACT_TYPE.JUICE_DISPENSER:
                return "juice dispenser";
            case ARTIFACT_TYPE.KUHL_AIDE_CAULDRON:
                return "kuhl aide cauldron";
            case ARTIFACT_TYPE.ROCKIN_CANDY:
                return "rockin' candy";
            case ARTIFACT_TYPE.SANDS_OF_TIME:
                return "sand stopper";
            case ARTIFACT_TYPE.SIGNET_OF_CONTROL:
                return "signet of control";
            case ARTIFACT_TYPE.THING_REVEALER:
                return "thing revealer";
            case ARTIFACT_TYPE.WORK_BOOTS:
                return "work boots";
        }

        Debug.LogWarning("unmapped artifact type : sprite name");
        return string.Empty;
    }

    /// <summary>
    /// Maps a RAD type to its sprite name; an unmapped type logs a warning and returns an empty
    /// string.
    /// </summary>
    public static string SpriteNameForRADType(RAD_TYPE type)
    {
        switch (type)
        {
            case RAD_TYPE.COOKIES_ON_EVOLVE:
                return "Cookie Dough";
            case RAD_TYPE.FREE_MUTATION_POINTS:
                return "Hyper Mutator";
            case RAD_TYPE.FREE_POPULATION_SLOTS:
                return "Living Room";
            case RAD_TYPE.IMPROVED_BUILDINGS:
                return "Fixer Upper";
            case RAD_TYPE.INCREASED_SLURPY_SPAWNS:
                return "Super Sizer";
            case RAD_TYPE.LONGER_TIME_WARPS:
                return "Glitchy";
            case RAD_TYPE.SELECTION:
                return "Selection";
            case RAD_TYPE.GREAT_FIELDS:
                return "Great Fields";
            case RAD_TYPE.VISIONS:
                return "Visions";
        }

        Debug.LogWarning("unmapped rad type : sprite name");
        return string.Empty;
    }

    /// <summary>
    /// Reads the completion counter for the world from the player stats; the double stat value is
    /// cut down to an int.
    /// </summary>
    public static int WorldClears(WORLD_TYPE world)
    {
        PlayerStat worldClears = null;
        switch (world)
        {
            case WORLD_TYPE.DESERT:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.DESERT_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.ICE:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.ICE_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.LAVA:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.LAVA_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.SPACE:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.SPACE_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.CELESTIAL:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.CELESTIAL_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.FOREST:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.FOREST_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.ANOTHER_LEVEL:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.ANOTHER_LEVEL_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.CANDY:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.CANDY_WORLD_COMPLETIONS);
                break;
            case WORLD_TYPE.SWAMP:
                worldClears = g.GetPlayerStat(PLAYER_STAT_TYPE.SWAMP_WORLD_COMPLETIONS);
                break;
            default:
                // Worlds without a completion stat throw instead of returning a default count.
                throw new ApplicationException("Terminal world error, unable to add world!");
        }

        return (int)worldClears.StatValue;
    }

    /// <summary>
    /// Gives each role a one-letter key; roles with no case return null rather than an empty
    /// string, so callers that build strings from the key must allow for null.
    /// </summary>
    public static string KeyForRole(CREATURE_ROLE role)
    {
        switch (role)
        {
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                return "C";
            case CREATURE_ROLE.SOLDIER:
                return "V";
            case CREATURE_ROLE.RESEARCH:
                return "B";
            case CREATURE_ROLE.LEADER:
                return "Z";
            case CREATURE_ROLE.UNASSIGNED:
                return "U";
            case CREATURE_ROLE.SACRIFICED:
                return "X";
        }

        return null;
    }

    /// <summary>
    /// Orders cards by the summed stats or by level and XP, then renames each card's GameObject to
    /// its position. Sorting happens only when the first utilized stat is a real stat. Otherwise,
    /// and for sort modes with no case such as LAST_ADDED, the current order is kept and only
    /// renamed.
    /// </summary>
    public static void SortCreatureCards(List<STAT_TYPE> utilizedStats, DERP_SORT_MODE derpSortMode, List<StandardCreatureCardController> creatureCardControllers)
    {
        if (utilizedStats != null && utilizedStats.Count > 0 && utilizedStats[0] != STAT_TYPE.NONE)
        {
            switch (derpSortMode)
            {
                case DERP_SORT_MODE.STATS_ASCENDING:
                case DERP_SORT_MODE.STATS_DESCENDING:
                    // Stat sum is the main key, and level and then XP break ties. The parameter is
                    // reassigned to the new list, so the caller's list keeps its order and the
                    // result is passed on only through the GameObject names.
                    creatureCardControllers = creatureCardControllers.OrderBy(c => c.Creature.SumOfCurrentStats(utilizedStats)).ThenBy(c => c.Creature.Level).ThenBy(c => c.Creature.XP).ToList();
                    if (derpSortMode == DERP_SORT_MODE.STATS_DESCENDING)
                    {
                        // Descending order is the ascending result reversed, so the tie-breakers
                        // come out descending as well.
                        creatureCardControllers.Reverse();
                    }
                    break;
                case DERP_SORT_MODE.XP_ASCENDING:
                case DERP_SORT_MODE.XP_DESCENDING:
                    // Level is the main key here, then XP within a level, with the stat sum only
                    // breaking full ties.
                    creatureCardControllers = creatureCardControllers.OrderBy(c => c.Creature.Level).ThenBy(c => c.Creature.XP).ThenBy(c => c.Creature.SumOfCurrentStats(utilizedStats)).ToList();
                    if (derpSortMode == DERP_SORT_MODE.XP_DESCENDING)
                    {
                        creatureCardControllers.Reverse();
                    }
                    break;
            }
        }

        for (int i = 0; i < creatureCardControllers.Count; i++)
        {
            // Four-digit zero-padded names sort as text in the same order as the indexes, for
            // example 7 becomes "0007" and 12 becomes "0012", as long as there are no more than
            // 10,000 cards.
            creatureCardControllers[i].gameObject.name = i.ToString("D4");
        }
    }

    /// <summary>
    /// Short labels do not show direction, so both stat modes read "Stats" and both XP modes read
    /// "XP"; an unmapped mode logs a warning and returns an empty string.
    /// </summary>
    public static string SortModeDescriptionForSortType(DERP_SORT_MODE derpSortMode, bool shortVersion = false)
    {
        switch (derpSortMode)
        {
            case DERP_SORT_MODE.LAST_ADDED:
                return shortVersion ? "Recent" : "Most recent added (default)";
            case DERP_SORT_MODE.STATS_ASCENDING:
                return shortVersion ? "Stats" : "Stats, ascending";
            case DERP_SORT_MODE.STATS_DESCENDING:
                return shortVersion ? "Stats" : "Stats, descending";
            case DERP_SORT_MODE.XP_ASCENDING:
                return shortVersion ? "XP" : "XP earned, ascending";
            case DERP_SORT_MODE.XP_DESCENDING:
                return shortVersion ? "XP" : "XP earned, descending";
        }

        Debug.LogWarning("unmapped derp sort mode");
        return string.Empty;
    }

    /// <summary>
    /// Loads the world's background texture from Resources under "backgrounds/"; an unmapped world
    /// returns null without trying a load.
    /// </summary>
    public static Texture TextureForWorldType(WORLD_TYPE wt)
    {
        string name = null;
        switch (wt)
        {
            case WORLD_TYPE.DESERT:
                name = "desert";
                break;
            case WORLD_TYPE.ICE:
                name = "ice";
                break;
            case WORLD_TYPE.LAVA:
                name = "lava";
                break;
            case WORLD_TYPE.SPACE:
                name = "moon";
                break;
            case WORLD_TYPE.CELESTIAL:
                name = "vortex";
                break;
            case WORLD_TYPE.FOREST:
                name = "forest";
                break;
            case WORLD_TYPE.CANDY:
                name = "candy";
                break;
            case WORLD_TYPE.ANOTHER_LEVEL:
                name = "another level";
                break;

            case WORLD_TYPE.SWAMP:
                name = "swamp";
                break;

            default:
                return null;
        }

        return Resources.Load<Texture>("backgrounds/" + name);

    }

    /// <summary>
    /// For research, mutation point and RAD point resets the cost is 5 times the resets already
    /// made, capped at 20: free the first time, then 5, 10, 15, and 20 from the fifth reset on. Map
    /// resets have no cap. Any other stat type costs int.MaxValue.
    /// </summary>
    public static int ResetCostByPlayerStatType(PLAYER_STAT_TYPE pst)
    {
        // The stat is fetched before the switch, so it is read for every type passed in, including
        // types that end up with the int.MaxValue cost.
        PlayerStat ps = g.GetPlayerStat(pst);
        int cost = int.MaxValue;
        switch (pst)
        {
            case PLAYER_STAT_TYPE.RESEARCH_RESETS:
                cost = Mathf.Min(20, 5 * (int)ps.StatValue);
                break;
            case PLAYER_STAT_TYPE.MUTATION_POINT_RESETS:
                cost = Mathf.Min(20, 5 * (int)ps.StatValue);
                break;
            case PLAYER_STAT_TYPE.RAD_POINT_RESETS:
                cost = Mathf.Min(20, 5 * (int)ps.StatValue);
                break;
            case PLAYER_STAT_TYPE.MAP_RESETS:
                cost = 5 * (int)ps.StatValue;
                break;
        }

        return cost;
    }

    /// <summary>
    /// Chooses the full-body sprite or the head sprite for a dialog character; an unmapped
    /// character logs a warning and returns an empty string.
    /// </summary>
    public static string SpriteNameForDialogCharacter(DIALOG_CHARACTER character, bool fullSizeCharacter = false)
    {
        switch (character)
        {
            case DIALOG_CHARACTER.VITA:
                return fullSizeCharacter ? "Vita" : "Vita-head";
            case DIALOG_CHARACTER.LOKO:
                return fullSizeCharacter ? "Loko" : "Loko-head";
            case DIALOG_CHARACTER.FORTUA:
                return fullSizeCharacter ? "Fortua" : "Fortua-head";
            case DIALOG_CHARACTER.TUNDA:
                return fullSizeCharacter ? "Tunda" : "Tunda-head";
            case DIALOG_CHARACTER.BOB:
                return fullSizeCharacter ? "Bob" : "Bob-head";

        }

        Debug.LogWarning("map me!");
        return string.Empty;
    }

    /// <summary>
    /// The agility and intelligence texts include the current species name from
    /// PopulationController; a stat type with no case gives an empty string.
    /// </summary>
    public static string StatDescriptionForStatType(STAT_TYPE StatType)
    {
        switch (StatType)
        {
            case STAT_TYPE.AGILITY:
                return "Having " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " with more of this stat enables faster Cookie production and faster Derp attacks in battle.";
            case STAT_TYPE.INTELLIGENCE:
                return "More of this stat helps " + Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName + " research new Powers and other abilities faster.";
            case STAT_TYPE.STRENGTH:
                return "Boosts Soldier attack power so they can hit harder in battle!";
            case STAT_TYPE.VITALITY:
                return "Increases Soldier health so they can take more hits from enemies in battle.";
        }

        return string.Empty;
    }

    /// <summary>
    /// get the generic benefit of a RAD item by its count multiplied w/ the RAD's benefit
    /// </summary>
    /// <param name="radItem"></param>
    /// <returns></returns>
    public static double RADBenefit(RADItem radItem)
    {
        // Looks up the RAD definition with the same type in the game data, then scales its Benefit
        // by the owned count. SELECTION compounds, with Benefit^count giving 1 at count 0.
        // COOKIES_ON_EVOLVE also compounds but gives 0 at count 0. Every other type is linear, so
        // a Benefit of 1.5 at count 2 gives 2.25 for the compounding types and 3 for the rest.
        RAD r = Singleton<DataController>.Instance.GameData.RADs.Find(i => i.RADType == radItem.RADType);

        if (r.RADType == RAD_TYPE.SELECTION)
        {
            return Math.Pow((float)r.Benefit, (int)radItem.RADCount);
        }
        else if (r.RADType == RAD_TYPE.COOKIES_ON_EVOLVE)
        {
            // The zero check makes an unowned RAD contribute nothing, where Pow would give 1.
            return (int)radItem.RADCount != 0 ? Math.Pow((float)r.Benefit, (int)radItem.RADCount) : 0;
        }

        return (int)radItem.RADCount * (float)r.Benefit;
    }

    /// <summary>
    /// Looks up the mutation definition by type and turns the owned count into a benefit value, in
    /// a form that depends on the type and matches how AppendTotalBenefit prints it.
    /// </summary>
    public static double MutationBenefit(MutationItem ei)
    {
        Mutation m = Singleton<DataController>.Instance.GameData.Mutations.Find(i => i.MutationType == ei.MutationType);
        if (m.MutationType == MUTATION_TYPE.TALENTED)
        {
            // Compounding multiplier: a benefit of 2 at count 3 gives 8x, and count 0 gives 1.
            return Math.Pow((float)m.MutationBenefit, (int)ei.MutationCount);
        }
        else if (m.MutationType == MUTATION_TYPE.FREAKY_STATS)
        {
            // Rounded down and then rounded to two significant digits, and 0 when none are owned;
            // AppendTotalBenefit shows it as a plus-or-minus spread.
            return (int)ei.MutationCount != 0 ? Math.Floor(Math.Pow((float)m.MutationBenefit, (int)ei.MutationCount)).RoundToSignificantDigits(2) : 0;
        }
        else if (m.MutationType == MUTATION_TYPE.EQUALIZE_STATS)
        {
            // The count times the benefit is the exponent of 1.22, and the result is rounded and
            // then cut to two significant digits; with none owned it is 0.
            return (int)ei.MutationCount != 0 ? Math.Round(Math.Pow(1.22, (int)ei.MutationCount * (float)m.MutationBenefit)).RoundToSignificantDigits(2) : 0;
        }
        else if (m.MutationType == MUTATION_TYPE.WISDOM_STAT_BONUS)
        {
            // Flat additive bonus, count times benefit, which is 0 when none are owned.
            return (int)ei.MutationCount * (float)m.MutationBenefit;
        }
        else if (m.MutationType == MUTATION_TYPE.BREEDING_SPEED || m.MutationType == MUTATION_TYPE.SCOUTING_SPEED)
        {
            // Each level adds the benefit's excess over 1, so a benefit of 1.1 at count 3 gives 1
            // + 0.1 × 3 = 1.3.
            return 1 + ((float)m.MutationBenefit - 1) * (int)ei.MutationCount;
        }

        {
            // Every other type is a multiplier of 1 plus count times benefit: 0.05 at count 4
            // gives 1.2, which AppendTotalBenefit prints as +20%.
            return 1 + (int)ei.MutationCount * (float)m.MutationBenefit;
        }
    }

    /// <summary>
    /// Builds the NGUI-coloured tooltip for a mutation: its name and description, the current total
    /// if any are owned, the total after one more upgrade, and a note on the species and RAD
    /// multipliers for the three stat-based types.
    /// </summary>
    public static string MutationBenefitDescription(Mutation mutation)
    {
        if (mutation == null)
        {
            return string.Empty;
        }

        // [00FF00] opens green text in NGUI markup and [-] closes it.
        string formatColor = "[00FF00]";
        MutationItem ei = mutation.MutationItem;
        // Clears the shared builder, which AppendTotalBenefit then writes into directly.
        sb.Length = 0;
        sb.Append(formatColor);
        sb.Append(mutation.MutationName);
        sb.Append("[-]: ");
        sb.Append(mutation.MutationDescription);
        sb.Append("\n");

        // add the explication for the creature's current level
        if (ei.MutationCount > 0)
        {
            sb.Append("\nCurrent: ");
            AppendTotalBenefit(ei, formatColor);
        }

        // The count is raised by one just long enough to price the next upgrade and then lowered
        // again; this changes the mutation's own item, so the decrement must stay paired with the
        // increment or the stored count stays one higher.
        ei.MutationCount += 1;
        sb.Append("\nUpgrade: ");
        AppendTotalBenefit(ei, formatColor);
        ei.MutationCount -= 1;

        // The multiplier note appears only when the species multiplier is above 1, which from
        // StatMultiplierForSpecies is every species after the first.
        if (Singleton<PopulationController>.Instance.SpeciesStatMultiplier > 1)
        {
            // these benefits are multiplied by the species bonus
            if (mutation.MutationType == MUTATION_TYPE.EQUALIZE_STATS ||
                mutation.MutationType == MUTATION_TYPE.WISDOM_STAT_BONUS ||
                mutation.MutationType == MUTATION_TYPE.FREAKY_STATS)
            {
                sb.Append("\n\nBenefit multiplied by ");

                sb.Append(Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName);
                sb.Append(" ");
                sb.Append("[00FF00]");
                sb.Append(NumberFormatting.MegaFormat(Singleton<PopulationController>.Instance.SpeciesStatMultiplier, true));
                sb.Append("[-] stat bonus");

                // The SELECTION RAD is mentioned only when it is actually boosting the value,
                // which means a benefit above 1.
                if (Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.SELECTION] > 1)
                {
                    sb.Append(" and ");
                    sb.Append("[00FF00]");
                    sb.Append(NumberFormatting.MegaFormat(Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.SELECTION], true));
                    sb.Append("x[-] RAD effect");
                }

                sb.Append(".");
            }
        }

        // The string is copied out of the shared builder here, before any later caller clears it.
        return sb.ToString();
    }

    /// <summary>
    /// Appends "count = value" to the shared builder, with the value formatted for the mutation
    /// type: an "x" prefix for compounding multipliers, an "x" suffix for speed multipliers,
    /// plus-or-minus, plus, or a percentage gain.
    /// </summary>
    static void AppendTotalBenefit(MutationItem mutationItem, string formatColor)
    {
        sb.Append(formatColor);
        sb.Append((int)mutationItem.MutationCount);
        sb.Append("[-] = ");
        sb.Append(formatColor);

        // The value comes from MutationBenefit, so the count set by the caller, including the
        // temporary increment in MutationBenefitDescription, is what gets priced.
        double total = MutationBenefit(mutationItem);

        if (mutationItem.MutationType == MUTATION_TYPE.TALENTED)
        {
            sb.Append("x");
            sb.Append(NumberFormatting.MegaFormat(total, true));
        }
        else if (mutationItem.MutationType == MUTATION_TYPE.BREEDING_SPEED ||
            mutationItem.MutationType == MUTATION_TYPE.SCOUTING_SPEED)
        {
            // Speed multipliers are printed like "1.3x", which matches the 1 + (benefit − 1) ×
            // count form.
            sb.Append(NumberFormatting.MegaFormat(total, false));
            sb.Append("x");
        }
        else if (mutationItem.MutationType == MUTATION_TYPE.FREAKY_STATS)
        {
            sb.Append("+/- ");
            sb.Append(NumberFormatting.MegaFormat(total, true));
        }
        else if (mutationItem.MutationType == MUTATION_TYPE.EQUALIZE_STATS)
        {
            sb.Append("+");
            sb.Append(NumberFormatting.MegaFormat(total, true));
        }
        else if (mutationItem.MutationType == MUTATION_TYPE.WISDOM_STAT_BONUS)
        {
            sb.Append("+");
            sb.Append(NumberFormatting.MegaFormat(total, true));
        }
        else
        {
            // want to append as an increase
            sb.Append("+");
            // Multipliers built as 1 + count × benefit are shown as a percentage gain: a total of
            // 1.2 becomes +20%.
            sb.Append(NumberFormatting.MegaFormat(Math.Round((total - 1) * 100), true));
            sb.Append("%");
        }

        sb.Append("[-]");
    }

    /// <summary>
    /// Colours an army comparison by the player-to-enemy ratio: more than double is green, less
    /// than half is red, and anything in between is yellow. For example, 300 against 100 gives a
    /// ratio of 3 and green. A zero enemy stat gives infinity, or NaN when both are zero, and NaN
    /// fails both tests and shows yellow.
    /// </summary>
    public static Color ColorForRelativeArmyStats(double playerStat, double enemyStat)
    {
        double ratio = playerStat / enemyStat;

        if (ratio > 2)
        {
            return Constants.GREEN_TINT;
        }
        else if (ratio < 0.5)
        {
            return Constants.RED_TINT;
        }
        else
        {
            return Constants.YELLOW_TINT;
        }
    }

    /// <summary>
    /// Energy given for a sacrifice, as a fraction up to 1 before multipliers: 0.1 + (1 −
    /// 0.96^(level − 1)). Level 1 gives 0.1, level 11 gives about 0.435, and from level 58 on the
    /// 1.0 cap applies.
    /// </summary>
    public static float EnergyForSacrificingCreature(Creature c)
    {
        // 10% for level 1 Derps, higher levels give more, up to 100%
        float energyForSacrificing = Mathf.Min(1.0f, .1f + ((1.0f - Mathf.Pow(0.96f, (int)c.Level - 1))));

        // Heart Burn power boosts the benefit from sacrificing
        energyForSacrificing *= Singleton<PowersController>.Instance.HeartBurnBenefitMultiplier;

        // celestil reduces by a factor of 10
        if (g.CurrentWorld == WORLD_TYPE.CELESTIAL)
        {
            // Applied after the Heart Burn multiplier, so on the celestial world the boosted value
            // is cut to a tenth.
            energyForSacrificing *= 0.1f;
        }

        // Rounded to one decimal, so the level 11 value of about 0.435 comes back as 0.4 when no
        // other multipliers apply.
        return (float)Math.Round(energyForSacrificing, 1);
    }

    /// <summary>
    /// BBCode codified hot key string
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string HotKeyString(string key)
    {
        return string.Empty;
    }

    public static string HotKeyString(params string[] keys)
    {
        return string.Empty;
    }

    /// <summary>
    /// Display name for a stat type; any type with no case gets the placeholder text at the end.
    /// </summary>
    public static string StatNameForStatType(STAT_TYPE type)
    {
        switch (type)
        {
            case STAT_TYPE.AGILITY:
                return "Agility";
            case STAT_TYPE.INTELLIGENCE:
                return "Intelligence";
            case STAT_TYPE.STRENGTH:
                return "Strength";
            case STAT_TYPE.VITALITY:
                return "Vitality";
        }

        return "Errrr";
    }

    /// <summary>
    /// Expands the colour tokens into NGUI hex colour codes and puts in the current species name.
    /// "[SPECIES]" is replaced before the bare "SPECIES" so the brackets go along with it. The bare
    /// token is replaced anywhere it appears, including inside longer words.
    /// </summary>
    public static string ReplaceTokensInString(string input)
    {
        input = input.Replace("[GREEN]", "[00FF00]");
        input = input.Replace("[RED]", "[FF4444]");
        input = input.Replace("[BLUE]", "[0C98D4]");
        input = input.Replace("[YELLOW]", "[FFE900]");
        input = input.Replace("[BLACK]", "[000000]");
        input = input.Replace("[PURPLE]", "[C600FF]");
        input = input.Replace("[SPECIES]", Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName);
        input = input.Replace("SPECIES", Singleton<PopulationController>.Instance.CurrentSpecies.SpeciesName);

        return input;
    }

    /// <summary>
    /// Achievement types with no case fall back to the generic "achievements" sprite.
    /// </summary>
    public static string SpriteNameForAchievementType(ACHIEVEMENT_TYPE t)
    {
        switch (t)
        {
            case ACHIEVEMENT_TYPE.STAT_REACHED:
                return "stats";
            case ACHIEVEMENT_TYPE.COOKIES_EARNED:
                return "Awesome Biscuit";
            case ACHIEVEMENT_TYPE.EVOLUTIONS:
                return "dna strand";
            case ACHIEVEMENT_TYPE.MAPS_CONQUERED:
                return "Enemy Crown Icon";
            case ACHIEVEMENT_TYPE.TILES_CONQUERED:
                return "Blob Pointy Hex";
            case ACHIEVEMENT_TYPE.RESEARCH_COMPLETE:
                return "lightbulb";
            case ACHIEVEMENT_TYPE.DERPS_SACRIFICED:
                return "Skull";
        }

        return "achievements";
    }

    /// <summary>
    /// Builds the numeral greedily and recursively, taking the largest symbol or subtractive pair
    /// that fits and recursing on what is left. For example, 1994 gives M, then CM for 994, then XC
    /// for 94 and IV for 4, which is MCMXCIV. 0 gives an empty string, and values outside 0 to 3999
    /// throw.
    /// </summary>
    public static string RomanNumeralsForInt(int number)
    {
        if (number < 0 || number > 3999)
        {
            throw new ArgumentOutOfRangeException("insert value betwheen 1 and 3999");
        }

        // This is the base case of the recursion: each call subtracts at least 1, so the chain
        // always ends at 0.
        if (number < 1)
        {
            return string.Empty;
        }
        if (number >= 1000)
        {
            return "M" + RomanNumeralsForInt(number - 1000);
        }
        if (number >= 900)
        {
            return "CM" + RomanNumeralsForInt(number - 900);
        }
        if (number >= 500)
        {
            return "D" + RomanNumeralsForInt(number - 500);
        }
        if (number >= 400)
        {
            return "CD" + RomanNumeralsForInt(number - 400);
        }
        if (number >= 100)
        {
            return "C" + RomanNumeralsForInt(number - 100);
        }
        if (number >= 90)
        {
            return "XC" + RomanNumeralsForInt(number - 90);
        }
        if (number >= 50)
        {
            return "L" + RomanNumeralsForInt(number - 50);
        }
        if (number >= 40)
        {
            return "XL" + RomanNumeralsForInt(number - 40);
        }
        if (number >= 10)
        {
            return "X" + RomanNumeralsForInt(number - 10);
        }
        if (number >= 9)
        {
            return "IX" + RomanNumeralsForInt(number - 9);
        }
        if (number >= 5)
        {
            return "V" + RomanNumeralsForInt(number - 5);
        }
        if (number >= 4)
        {
            return "IV" + RomanNumeralsForInt(number - 4);
        }
        if (number >= 1)
        {
            return "I" + RomanNumeralsForInt(number - 1);
        }
        throw new ArgumentOutOfRangeException("something bad happened");
    }

    /// <summary>
    /// Highest single stat value over every stat of every creature in g; with no creatures, or only
    /// stats at or below zero, it returns 0.
    /// </summary>
    public static double MaxStat()
    {
        double max = 0;

        for (int i = 0; i < g.Creatures.Count; i++)
        {
            Creature c = g.Creatures[i];
            for (int j = 0; j < c.Stats.Count; j++)
            {
                max = Math.Max(c.Stats[j].Value, max);
            }
        }

        return max;
    }

    /// <summary>
    /// Finds the creature whose weakest stat is the highest. For example, a creature with stats 5
    /// and 9 scores 5, one with 7 and 8 scores 7, and the result is 7. With no creatures the result
    /// is 0.
    /// </summary>
    public static double MaxMinBreedingStat()
    {
        double max = 0;

        // find the creature whose lowest stat is the highest
        max = 0;
        for (int i = 0; i < g.Creatures.Count; i++)
        {
            Creature c = g.Creatures[i];
            double min = double.MaxValue;

            for (int j = 0; j < c.Stats.Count; j++)
            {
                min = Math.Min(min, c.Stats[j].Value);
            }

            max = Math.Max(min, max);
        }

        return max;
    }

    /// <summary>
    /// Formats a duration for display. NaN and anything too large for a TimeSpan give "Eons!", and
    /// negative values count as zero. Longer spans are first rounded up, to whole hours from one
    /// day, whole minutes from one hour, and whole seconds from ten seconds. Each result shows at
    /// most two units.
    /// </summary>
    public static string FormatSecondsAsTimeString(this float seconds)
    {
        if (float.IsNaN(seconds))
        {
            // float.MaxValue exceeds the TimeSpan limit checked below, so NaN takes the "Eons!"
            // path.
            seconds = float.MaxValue;
        }

        // Checking against TimeSpan.MaxValue first keeps TimeSpan.FromSeconds from throwing
        // OverflowException on huge inputs.
        double dateTimeMaxSeconds = TimeSpan.MaxValue.TotalSeconds;
        double dateTimeTimeLeft = seconds;

        if (dateTimeTimeLeft > dateTimeMaxSeconds)
        {
            return "Eons!";
        }

        if (seconds < 0)
        {
            seconds = 0;
        }

        TimeSpan ts = TimeSpan.FromSeconds(seconds);
        if (seconds >= 3600 * 24 * 1)
        {
            ts = TimeSpan.FromHours(Math.Ceiling(ts.TotalHours));
        }
        else if (seconds >= 3600)
        {
            // Rounding up means partial minutes count in full: 5400.5 seconds is about 90.008
            // minutes, which becomes 91 and is shown as "1h 31m".
            ts = TimeSpan.FromMinutes(Math.Ceiling(ts.TotalMinutes));
        }
        else if (seconds >= 10)
        {
            ts = TimeSpan.FromSeconds(Math.Ceiling(ts.TotalSeconds));
        }

        // Clears the shared builder before writing the result.
        sb.Length = 0;

        // 3.1536E7 seconds is 365 days. Years are counted as 365.242 days, so 400 days gives 1
        // whole year with 34.758 days left over, shown as "1y 34d".
        if (ts.TotalSeconds >= 3.1536E7)
        {
            // decimal keeps the year division and the subtraction of whole years from picking up
            // binary rounding errors in the day count.
            decimal td = (decimal)ts.TotalDays;
            decimal years = (td / new decimal(365.242));
            int wholeYears = (int)Math.Floor(years);
            td -= (wholeYears * new decimal(365.242));
            int wholeDays = (int)Math.Floor(td);

            sb.Append(wholeYears);
            sb.Append("y");

            if (wholeDays > 0)
            {
                sb.Append(" ");
                sb.Append(wholeDays);
                sb.Append("d");
            }
        }
        else if (ts.TotalSeconds >= 24 * 3600)
        {
            if (ts.TotalHours / 24 != 0)
            {
                ts = TimeSpan.FromHours(Math.Ceiling(ts.TotalHours));
            }

            sb.Append((int)ts.TotalDays);
            sb.Append("d");

            if (ts.Hours > 0)
            {
                sb.Append(" ");
                sb.Append(ts.Hours);
                sb.Append("h");
            }
        }
        else if (ts.TotalSeconds >= 3600)
        {
            if (ts.TotalMinutes / 60 != 0)
            {
                ts = TimeSpan.FromMinutes(Math.Ceiling(ts.TotalMinutes));
            }

            sb.Append(ts.Hours);
            sb.Append("h");

            if (ts.Minutes > 0)
            {
                sb.Append(" ");
                sb.Append(ts.Minutes);
                sb.Append("m");
            }
        }
        else if (ts.TotalSeconds >= 60)
        {
            if (ts.TotalSeconds / 60 != 0)
            {
                ts = TimeSpan.FromSeconds(Math.Ceiling(ts.TotalSeconds));
            }

            sb.Append(ts.Minutes);
            sb.Append("m");

            if (ts.Seconds > 0)
            {
                sb.Append(" ");
                sb.Append(ts.Seconds);
                sb.Append("s");
            }
        }
        // display up to 10s
        else if (ts.TotalSeconds >= 10)
        {
            // From 10 to 59 seconds only whole seconds are shown, rounded up, so 12.2 seconds
            // reads "13s".
            ts = TimeSpan.FromSeconds(Math.Ceiling(ts.TotalSeconds));
            sb.Append(ts.Seconds);
            sb.Append("s");
        }
        else if (ts.TotalSeconds >= .05)
        {
            // Under ten seconds one truncated tenth is shown: 3.27 seconds has 270 milliseconds,
            // and 270 / 100 floors to 2, so it reads "3.2s". Below 0.05 seconds the next branch
            // shows "0s".
            sb.Append(ts.Seconds);
            sb.Append(".");
            sb.Append(Mathf.FloorToInt(ts.Milliseconds / 100f));
            sb.Append("s");
        }
        else
        {
            sb.Append("0");
            sb.Append("s");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sprite name for a map cell; plain and removed cells have no icon and return an empty string
    /// without a warning.
    /// </summary>
    public static string SpriteNameForWarfareCellType(WARFARE_CELL_TYPE cellType)
    {
        switch (cellType)
        {
            case WARFARE_CELL_TYPE.NORMAL:
            case WARFARE_CELL_TYPE.REMOVED:
                return string.Empty;
            case WARFARE_CELL_TYPE.COOKIE_FACTORY:
                return "cookie factory";
            case WARFARE_CELL_TYPE.UNIVERSITY:
                return "university";
            case WARFARE_CELL_TYPE.ENEMY_BASE:
                return "Enemy Crown Icon";
            case WARFARE_CELL_TYPE.ARMORY:
                return "armory icon";
            case WARFARE_CELL_TYPE.STARTING_LOCATION:
                return "CrownIcon";
            case WARFARE_CELL_TYPE.WRECKAGE:
                return "wood boards";
            case WARFARE_CELL_TYPE.CANDY_MILL:
                return "candy mill";
        }

        Debug.LogWarning("unmapped warfare cell type > sprite name");
        return string.Empty;
    }

    /// <summary>
    /// Extension giving the display name for a map cell; REMOVED has no case and so logs a warning.
    /// </summary>
    public static string NameForWarfareCellType(this WARFARE_CELL_TYPE cellType)
    {
        switch (cellType)
        {
            case WARFARE_CELL_TYPE.NORMAL:
                return string.Empty;
            case WARFARE_CELL_TYPE.COOKIE_FACTORY:
                return "Cookie Factory";
            case WARFARE_CELL_TYPE.UNIVERSITY:
                return "University";
            case WARFARE_CELL_TYPE.ENEMY_BASE:
                return "Enemy Leader Base";
            case WARFARE_CELL_TYPE.ARMORY:
                return "Armory";
            case WARFARE_CELL_TYPE.STARTING_LOCATION:
                return "Derp HQ";
            case WARFARE_CELL_TYPE.WRECKAGE:
                return "The wreckage of another building.";
            case WARFARE_CELL_TYPE.CANDY_MILL:
                return "Candy Mill";
        }

        Debug.LogWarning("unmapped warfare cell type > name");
        return string.Empty;

    }

    /// <summary>
    /// Describes what a building cell gives, with count choosing singular or plural; a count of 0
    /// or 1 both take the singular. Cell types with no benefit text, such as the enemy base, log a
    /// warning.
    /// </summary>
    public static string BenefitForWarfareCellType(WARFARE_CELL_TYPE cellType, int count)
    {
        switch (cellType)
        {
            case WARFARE_CELL_TYPE.NORMAL:
                return string.Empty;
            case WARFARE_CELL_TYPE.COOKIE_FACTORY:
                return "Cookie Production";
            case WARFARE_CELL_TYPE.UNIVERSITY:
                return "Research Output";
            case WARFARE_CELL_TYPE.ARMORY:
                return "Army Attack Power and Health";
            case WARFARE_CELL_TYPE.WRECKAGE:
                return "Building " + (count <= 1 ? "Material" : "Materials") + " from the wreckage";
            case WARFARE_CELL_TYPE.CANDY_MILL:
                return (count <= 1 ? "Candy" : "Candies") + " every week of game time";
        }

        Debug.LogWarning("unmapped warfare cell type > name");
        return string.Empty;
    }

    /// <summary>
    /// Display name for the four assignable roles; other roles log a warning and return an empty
    /// string.
    /// </summary>
    public static string NameForCreatureRole(CREATURE_ROLE role)
    {
        switch (role)
        {
            case CREATURE_ROLE.UNASSIGNED:
                return "Unassigned";
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                return "Production";
            case CREATURE_ROLE.RESEARCH:
                return "Research";
            case CREATURE_ROLE.SOLDIER:
                return "Army";
        }

        Debug.LogWarning("unampped name for creature role");
        return string.Empty;
    }

    /// <summary>
    /// Icon for every role; UNKNOWN quietly returns an empty string, while a value outside the
    /// listed cases logs a warning first.
    /// </summary>
    public static string SpriteNameForCreatureRole(CREATURE_ROLE role)
    {
        switch (role)
        {
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                return "Awesome Biscuit";
            case CREATURE_ROLE.RESEARCH:
                return "lightbulb";
            case CREATURE_ROLE.SOLDIER:
                return "Sword";
            case CREATURE_ROLE.LEADER:
                return "CrownIcon";
            case CREATURE_ROLE.UNASSIGNED:
                return  "Modifiers_Sleep";
            case CREATURE_ROLE.SACRIFICED:
                return "Skull";
            case CREATURE_ROLE.UNKNOWN:
                return string.Empty;
            default:
                Debug.LogWarning("unampped sprite name for creature role: " + role);
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Maps in-app purchase product IDs to potion sprite names by exact string match; unknown IDs
    /// log a warning and return an empty string.
    /// </summary>
    public static string SpriteNameForPotionIAPID(string IAPID)
    {
        switch (IAPID)
        {
            case "com.norlafen.slurpyderpy.energypotions":
                return "potion energy";
            case "com.norlafen.slurpyderpy.breedingpotions":
                return "potion breeding";
            case "com.norlafen.slurpyderpy.hotminutepotions":
                return "potion hot minute";
            case "com.norlafen.slurpyderpy.farsightpotions":
                return "potion farsight";
            case "com.norlafen.slurpyderpy.timewarppotions":
                return "potion timewarp";
        }

        Debug.LogWarning("wah wah, forgot to map potion sprite name!");
        return string.Empty;
    }

    public static double OneHourOfCookieProduction()
    {
        // Cookies for one hour: 3600 times the base per-second rate times every active multiplier.
        // With SYNERGY unlocked, each worker after the first doubles output, so 4 workers give 2^3
        // = 8x. The ANOTHER_LEVEL world halves the total.
        return 3600 * ProductionScreenController.Instance.BaseCookiesPerSecond
            * g.ResearchCookieProductionMultiplier
            * g.CookieFactoryMultiplier
            * Singleton<PopulationController>.Instance.MutationBenefits[MUTATION_TYPE.TALENTED]
            * ProductionScreenController.Instance.CookieTaskMastersBenefit
            * (g.UnlockedPowers.Contains(POWER_TYPE.SYNERGY) ? Mathf.Pow(2, (ProductionScreenController.Instance.CookieWorkers.Count - 1))
            : 1f)
            * (g.CurrentWorld == WORLD_TYPE.ANOTHER_LEVEL ? 0.5 : 1)
            * ProductionScreenController.Instance.CookieUpgradeController.ProductionUpgradeController.Benefit;
    }

    public static string SpriteNameForPowerType(POWER_TYPE type)
    {
        switch (type)
        {
            case POWER_TYPE.PATCH_UP:
                return "Patch";
            case POWER_TYPE.INSTA_BREED:
                return "Population Icon";
            case POWER_TYPE.WOOHOO_JUICE:
                return "Love Potion";
            case POWER_TYPE.SUGAR_RUSH:
                return "sugar cubes";
            case POWER_TYPE.TIME_WARP:
                return "Clock";
            case POWER_TYPE.WAR_SONG:
                return "war song";
            case POWER_TYPE.HEART_BURN:
                return "heartburn";
            case POWER_TYPE.GENE_GENIE:
                return "potion breeding";
            case POWER_TYPE.BOOT_CAMP:
                return "boot camp icon";
            case POWER_TYPE.REAPER:
                return "reaper";
            case POWER_TYPE.GENERAL:
                return "Tunda-head";
            case POWER_TYPE.FIRST_STRIKE:
                return "ninja";
            case POWER_TYPE.DRAFT:
                return "summon";
            case POWER_TYPE.TASKMASTERS:
                return "megaphone";
            case POWER_TYPE.ANGEL:
                return "angel";
            case POWER_TYPE.HOT_MINUTE:
                return "potion hot minute";
            case POWER_TYPE.TRADE:
                return "trade";
            case POWER_TYPE.SYNERGY:
                return "synergy";
            case POWER_TYPE.BLOODTHIRSTY:
                return "bloodthirsty";
            case POWER_TYPE.LOVE_O_RAMA:
                return "breed buff";
            case POWER_TYPE.SUPER_POWERED:
                return "super powered";
            case POWER_TYPE.WALL_BOUNCER:
                return "potion energy";
            case POWER_TYPE.DERP_HAMMER:
                return "hammer";
        }

        return string.Empty;
    }

    /// <summary>
    /// Scales NextDouble, which lies in [0, 1), onto the range, so the result can equal minimum but
    /// never maximum; a draw of 0.25 over 10 to 30 gives 15.
    /// </summary>
    public static double DoubleInRange(System.Random r, double minimum, double maximum)
    {
        double next = r.NextDouble();
        double result = next * (maximum - minimum) + minimum;
        return result;
    }

    /// <summary>
    /// Returns a long from min up to but not including max, because the final value is taken modulo
    /// the range. For example, min 10 and max 15 give a range of 5 and results 10 to 14. It throws
    /// when max is not greater than min.
    /// </summary>
    public static long LongInRange(System.Random random, long min, long max)
    {
        if (max <= min)
        {
            throw new ArgumentOutOfRangeException("max", "max must be > min!");
        }

        //Working with ulong so that modulo works correctly with values > long.MaxValue
        ulong uRange = (ulong)(max - min);

        //Prevent a modolo bias; see http://stackoverflow.com/a/10984975
        //for more information.
        //In the worst case, the expected number of calls is 2 (though usually it's
        //much closer to 1) so this loop doesn't really hurt performance at all.
        ulong ulongRand;
        // Each pass fills eight random bytes and reads them as a 64-bit unsigned value; values in
        // the top band, where a full cycle of the range would not fit, are drawn again.
        do
        {
            byte[] buf = new byte[8];
            random.NextBytes(buf);
            ulongRand = (ulong)BitConverter.ToInt64(buf, 0);
        } while (ulongRand > ulong.MaxValue - ((ulong.MaxValue % uRange) + 1) % uRange);

        // The remainder lies in [0, uRange), and adding min shifts it into the requested range.
        return (long)(ulongRand % uRange) + min;
    }

    /// <summary>
    /// Android only: asks a Java storage helper, through JNI, for the activity's internal storage
    /// path and joins the file name onto it. On any exception it logs the message, sends an
    /// analytics event and returns null, so callers must check for null.
    /// </summary>
    public static string PathFromFileName(string filename)
    {
        try
        {
            // The nested using blocks dispose each Java class and object reference as soon as the
            // path has been read.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var currentActivity =
                       unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var storage = new AndroidJavaClass("com.norlafen.Storage"))
                    {
                        var path = storage.CallStatic<string>("GetInternalStoragePath", currentActivity);
                        return System.IO.Path.Combine(path, filename);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.Log("EX:" + ex.Message);
            AnalyticsHelper.LogEvent("EX_GET_STORAGE_LOCATION", new Dictionary<string, object>() { { "Exception", ex.Message } });
            return null;
        }
    }

    /// <summary>
    /// Colours the button's tween target, using its UISprite if it has one and otherwise its
    /// UITexture, and then derives the hover, pressed and disabled states by darkening the base
    /// colour by 0.1, 0.2 and 0.3.
    /// </summary>
    public static void SetDefaultButtonColors(UIButton b, Color defaultColor)
    {
        UISprite s = b.tweenTarget.GetComponent<UISprite>();
        if (s != null)
        {
            s.color = defaultColor;
        }
        else
        {
            // A target without a UISprite is expected to carry a UITexture.
            UITexture t = b.tweenTarget.GetComponent<UITexture>();

            t.color = defaultColor;
        }
        b.hover = defaultColor.DarkenColor(0.1f);
        b.pressed = defaultColor.DarkenColor(0.2f);
        b.disabledColor = defaultColor.DarkenColor(0.3f);
        b.defaultColor = defaultColor;
        // UpdateColor(true) applies the new colours immediately instead of tweening to them.
        b.UpdateColor(true);
    }

    /// <summary>
    /// Gives every button state the same colour; it writes and refreshes only when at least one
    /// state differs, so calling it every frame with an unchanged colour does no work.
    /// </summary>
    public static void SetAllButtonColors(this UIButton b, Color defaultColor)
    {
        if (b.disabledColor != defaultColor || b.pressed != defaultColor || b.hover != defaultColor || b.defaultColor != defaultColor)
        {
            b.disabledColor = b.pressed = b.hover = b.defaultColor = defaultColor;
            b.UpdateColor(true);
        }
    }

    /// <summary>
    /// Picks the card context for the three roles that have work nodes; any other role gives
    /// UNKNOWN.
    /// </summary>
    public static CREATURE_CARD_CONTEXT CreatureCardContextForCreatureRole(CREATURE_ROLE role)
    {
        switch (role)
        {
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                return CREATURE_CARD_CONTEXT.BAKE_NODE;
            case CREATURE_ROLE.RESEARCH:
                return CREATURE_CARD_CONTEXT.RESEARCH_NODE;
            case CREATURE_ROLE.SOLDIER:
                return CREATURE_CARD_CONTEXT.SOLDIER_NODE;
        }

        return CREATURE_CARD_CONTEXT.UNKNOWN;
    }

    /// <summary>
    /// Coroutine, to be run with StartCoroutine, that snaps the parent UIScrollView back to its
    /// start, once after the end of the frame and again 0.1 seconds later unless the user has begun
    /// dragging. The parameter g hides the static GameState field inside this method.
    /// </summary>
    public static IEnumerator _ResetScrollContentsPosition(GameObject g)
    {
        UIScrollView sv = g.transform.parent.GetComponent<UIScrollView>();

        // Waiting for the end of the frame lets content added this frame be laid out before the
        // position is reset.
        yield return Yielders.EndOfFrame;
        if (sv != null)
        {
            sv.ResetPosition();
            sv.RestrictWithinBounds(true, true, false);
        }
        yield return Yielders.WaitFor(.1f);
        if (sv != null && !sv.isDragging)
        {
            sv.ResetPosition();
            sv.RestrictWithinBounds(true, true, false);
        }
    }

    /// <summary>
    /// Coroutine that runs the action once, after the wait returned by Yielders.WaitFor(delay); it
    /// has to be started with StartCoroutine for either step to happen.
    /// </summary>
    public static IEnumerator _ActionAfterDelay(System.Action action, float delay)
    {
        yield return Yielders.WaitFor(delay);
        action();
    }

    /// <summary>
    /// Cookie price of the next limit upgrade for a role. The effective level is the current limit
    /// plus currentLimitOffset, minus the free RAD slots and the upgrades already bought with
    /// slurpies. The price is level^(base^level) times a role factor, with a steeper base on the
    /// SPACE world. For example, cookie production off SPACE at level 3 gives 3^(1.3^3), about
    /// 11.18, times 200, which is 2235 after rounding down. Roles with no case cost
    /// double.MaxValue.
    /// </summary>
    public static double CookieUpgradeCost(CREATURE_ROLE role, int currentLimitOffset)
    {
        int currentLimit = CurrentPopulationLimitForRole(role) + currentLimitOffset - (int)Singleton<PopulationController>.Instance.RADBenefits[RAD_TYPE.FREE_POPULATION_SLOTS];

        double cost = double.MaxValue;
        if (role == CREATURE_ROLE.UNASSIGNED)
        {
            // Upgrades bought with slurpies do not raise the cookie price.
            currentLimit -= (int)g.PopulationUpgradesPurchasedWithSlurpies;

            // The population limit is shifted down by a further 2 before pricing.
            currentLimit -= 2;
            if (g.CurrentWorld == WORLD_TYPE.SPACE)
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.38, currentLimit)) * 250;
            }
            else
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.11, currentLimit)) * 250;
            }

            // The population upgrade never costs less than 200, which covers small or zero
            // effective levels where the power formula gives little or nothing.
            cost = Math.Max(cost, 200);
        }
        else if (role == CREATURE_ROLE.RESEARCH)
        {
            currentLimit -= (int)g.ResearchUpgradesPurchasedWithSlurpies;

            if (g.CurrentWorld == WORLD_TYPE.SPACE)
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.8, currentLimit)) * 500;
            }
            else
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.4, currentLimit)) * 500;
            }
        }
        else if (role == CREATURE_ROLE.SOLDIER)
        {
            currentLimit -= (int)g.SoldierUpgradesPurchasedWithSlurpies;

            if (g.CurrentWorld == WORLD_TYPE.SPACE)
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.8, currentLimit)) * 1000;
            }
            else
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.4, currentLimit)) * 1000;
            }
        }
        else if (role == CREATURE_ROLE.COOKIE_PRODUCTION)
        {
            currentLimit -= (int)g.CookieUpgradesPurchasedWithSlurpies;

            if (g.CurrentWorld == WORLD_TYPE.SPACE)
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.7, currentLimit)) * 200;
            }
            else
            {
                cost = Math.Pow(currentLimit, Math.Pow(1.3, currentLimit)) * 200;
            }
        }

        return Math.Floor(cost);
    }

    /// <summary>
    /// Slurpy price of the next limit upgrade: the number already bought this way plus 1, times 5
    /// for population, 10 for research, 20 for soldiers, or 4 otherwise. A third soldier upgrade,
    /// with 2 already bought, costs 60.
    /// </summary>
    public static double SlurpyUpgradeCost(CREATURE_ROLE role)
    {
        int slurpyOffsets = int.MaxValue;
        switch (role)
        {
            case CREATURE_ROLE.UNASSIGNED:
                slurpyOffsets = (int)g.PopulationUpgradesPurchasedWithSlurpies + 1;
                break;
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                slurpyOffsets = (int)g.CookieUpgradesPurchasedWithSlurpies + 1;
                break;
            case CREATURE_ROLE.SOLDIER:
                slurpyOffsets = (int)g.SoldierUpgradesPurchasedWithSlurpies + 1;
                break;
            case CREATURE_ROLE.RESEARCH:
                slurpyOffsets = (int)g.ResearchUpgradesPurchasedWithSlurpies + 1;
                break;
        }

        double slurpyCost;
        if (role == CREATURE_ROLE.UNASSIGNED)
        {
            slurpyCost = 5 * slurpyOffsets;
        }
        else if (role == CREATURE_ROLE.RESEARCH)
        {
            slurpyCost = 10 * slurpyOffsets;
        }
        else if (role == CREATURE_ROLE.SOLDIER)
        {
            slurpyCost = 20 * slurpyOffsets;
        }
        else
        {
            slurpyCost = 4 * slurpyOffsets;
        }
        return Math.Floor(slurpyCost);
    }

    /// <summary>
    /// Reads the limit that UpgradePopulationLimit raises for the same role; any other role logs an
    /// error and reports 9999.
    /// </summary>
    public static int CurrentPopulationLimitForRole(CREATURE_ROLE role)
    {
        int currentLimit;
        switch (role)
        {
            case CREATURE_ROLE.UNASSIGNED:
                currentLimit = g.PopulationLimit;
                break;
            case CREATURE_ROLE.COOKIE_PRODUCTION:
                currentLimit = g.CookieProductionLimit;
                break;
            case CREATURE_ROLE.RESEARCH:
                currentLimit = g.ResearchPopulationLimit;
                break;
            case CREATURE_ROLE.SOLDIER:
                currentLimit = g.SoldierPopulationLimit;
                break;
            default:
                Debug.LogError("unknown role > upgrade cost mapping");
                currentLimit = 9999;
                break;
        }
        return currentLimit;
    }

    /// <summary>
    /// differential of a creature to the leader creature's stats
    /// </summary>
    /// <param name="creature"></param>
    /// <returns></returns>
    public static float StatDeltaVsLeader(Creature creature)
    {
        return StatDeltaVsLeader(creature, false);
    }

    /// <summary>
    /// differential of a creature to the leader creature's stats
    /// optionally force operation of powers function, as when asking about warfare stats
    /// </summary>
    /// <param name="creature"></param>
    /// <param name="forceSensibleDeltaMode"></param>
    /// <returns></returns>
    public static float StatDeltaVsLeader(Creature creature, bool forceSensibleDeltaMode)
    {
        double scoreToCompare = 0;
        Creature leader = creature.Sex == SEX.MALE ? Singleton<PopulationController>.Instance.King : Singleton<PopulationController>.Instance.Queen;
        if (leader == null)
        {
            return 0;
        }

        for (int i = 0; i < leader.Stats.Count; i++)
        {
            Stat leaderStat = leader.Stats[i];
            // The creature is expected to carry every stat type the leader has.
            Stat s = creature.Stats.Find(c => c.StatType == leaderStat.StatType);
            if (leaderStat.Value <= s.Value)
            {
                scoreToCompare += 1 - (leaderStat.Value / s.Value);
            }
            else if (Singleton<PowersController>.Instance.AngelMode == 1 || forceSensibleDeltaMode)
            {
                scoreToCompare -= 1 - (s.Value / leaderStat.Value);
            }
            else
            {
                // if all single stats must be better than leader's, assign a huge negative value for a very low total score
                scoreToCompare -= double.MaxValue;
            }
        }

        // A sum pushed to −double.MaxValue or below turns into negative infinity when converted to
        // float.
        return (float)scoreToCompare;
    }

    /// <summary>
    /// get the lowest differential vs other unassigned creatures of the same sex
    /// </summary>
    /// <param name="creature"></param>
    /// <returns></returns>
    public static float StatDeltaVsUnassigned(Creature creature)
    {
        double lowestScore = 0;
        double scoreToCompare = 0;
        // The leader is used only for the AngelMode 2 filter below.
        Creature leader = creature.Sex == SEX.MALE ? Singleton<PopulationController>.Instance.King : Singleton<PopulationController>.Instance.Queen;

        // unassigned creatures of the same sex, excluding this creature
        List<Creature> sameSexUnassignedCreatures = g.Creatures.FindAll(c => c.Sex == creature.Sex && c != creature && c.Role == CREATURE_ROLE.UNASSIGNED);
        for (int i = 0; i < sameSexUnassignedCreatures.Count; i++)
        {
            Creature c = sameSexUnassignedCreatures[i];
            // In AngelMode 2, rivals that do not beat the leader in every stat are skipped and
            // cannot lower the score.
            if (Singleton<PowersController>.Instance.AngelMode == 2)
            {
                bool hasStatAtOrBelowLeader = false;
                for (int j = 0; j < c.Stats.Count; j++)
                {
                    Stat itemStat = c.Stats[j];
                    Stat leaderStat = leader.Stats.Find(cr => cr.StatType == itemStat.StatType);

                    if (itemStat.Value <= leaderStat.Value)
                    {
                        hasStatAtOrBelowLeader = true;
                        break;
                    }
                }

                if (hasStatAtOrBelowLeader)
                {
                    continue;
                }
            }

            scoreToCompare = 0;

            for (int j = 0; j < c.Stats.Count; j++)
            {
                Stat itemStat = c.Stats[j];
                Stat unassignedStat = creature.Stats.Find(cr => cr.StatType == itemStat.StatType);

                // A stat where the rival is lower adds to the score and one where the rival is
                // higher subtracts, using the same ratio form as StatDeltaVsLeader.
                if (itemStat.Value <= unassignedStat.Value)
                {
                    scoreToCompare += 1 - (itemStat.Value / unassignedStat.Value);
                }
                else
                {
                    scoreToCompare -= 1 - (unassignedStat.Value / itemStat.Value);
                }
            }

            if (scoreToCompare < lowestScore)
            {
                // keep the lowest score
                lowestScore = scoreToCompare;
            }
        }

        return (float)lowestScore;
    }

    public static string SpriteNameForStatType(STAT_TYPE type)
    {
        switch (type)
        {
            case STAT_TYPE.AGILITY:
                return "agility icon";
            case STAT_TYPE.STRENGTH:
                return "strength icon";
            case STAT_TYPE.VITALITY:
                return "vitality icon";
            case STAT_TYPE.INTELLIGENCE:
                return "intelligence icon";
        }

        return string.Empty;
    }

    /// <summary>
    /// Refreshes the stat labels only on cards that share the new leader's sex, since
    /// StatDeltaVsLeader compares each creature with the leader of its own sex.
    /// </summary>
    public static void UpdateCreatureCardControllersStatsVsNewLeader(List<StandardCreatureCardController> cards, Creature newLeader)
    {
        // Cards of the same sex as the new leader: the ones whose delta depends on that leader.
        List<StandardCreatureCardController> leaderSameSexCards = cards.FindAll(i => i.Creature.Sex == newLeader.Sex);

        for (int i = 0; i < leaderSameSexCards.Count; i++)
        {
            StandardCreatureCardController c = leaderSameSexCards[i];
            c.UpdateStatLabels(false);
        }
    }

    /// <summary>
    /// Splits a dotted version such as "1.4.2" into {1, 4, 2}; any part that is not a whole number
    /// makes int.Parse throw FormatException.
    /// </summary>
    public static int[] VersionNumbersFromString(string saveGameVersion)
    {
        string[] parts = saveGameVersion.Split('.');
        int[] nums = Array.ConvertAll(parts, int.Parse);

        return nums;
    }

    /// <summary>
    /// Compares major, then minor, then patch numbers. A save at 1.5.0 is newer than 1.4.9 because
    /// 5 &gt; 4 at the second position, and equal versions return false. Both strings need at least
    /// three parts, and anything after the third is ignored.
    /// </summary>
    public static bool VersionIsNewerThanCurrent(string GameSaveVersion)
    {
        int[] saveVer = VersionNumbersFromString(GameSaveVersion);
        int[] currentVer = VersionNumbersFromString(Singleton<DataController>.Instance.Version);

        if (saveVer[0] > currentVer[0] ||
            (saveVer[0] == currentVer[0] && saveVer[1] > currentVer[1]) ||
            (saveVer[0] == currentVer[0] && saveVer[1] == currentVer[1] && saveVer[2] > currentVer[2]))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Decides whether another save has made more progress by comparing, in order, slurpies earned,
    /// total evolutions, highest generation bred and total cookies produced. The first stat that
    /// differs decides the result. A null save, or a full tie, returns false.
    /// </summary>
    public static bool GameStateHasMoreProgressThanCurrent(GameState alt)
    {
        if (alt == null)
        {
            return false;
        }

        PlayerStat slurpiesEarned = g.GetPlayerStat(PLAYER_STAT_TYPE.SLURPIES_EARNED);
        PlayerStat altSlurpiesEarned = alt.GetPlayerStat(PLAYER_STAT_TYPE.SLURPIES_EARNED);

        // A difference in slurpies earned settles the comparison, so the later stats are read only
        // when this one is tied.
        if (altSlurpiesEarned.StatValue > slurpiesEarned.StatValue)
        {
            Debug.Log("alt game save has more slurpies earned");
            return true;
        }
        else if (altSlurpiesEarned.StatValue < slurpiesEarned.StatValue)
        {
            Debug.Log("alt game save has fewer slurpies earned");
            return false;
        }

        // Evolutions
        PlayerStat evolutionsEarned = g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS);
        PlayerStat altEvolutionsEarned = alt.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_EVOLUTIONS);

        if (altEvolutionsEarned.StatValue > evolutionsEarned.StatValue)
        {
            Debug.Log("alt game save has more evolutions");
                return true;
            }
        else if (altEvolutionsEarned.StatValue < evolutionsEarned.StatValue)
        {
            Debug.Log("current game has more evolutions");
            return false;
        }

        // Derp Generations Bred
        PlayerStat generationsBred = g.GetPlayerStat(PLAYER_STAT_TYPE.HIGHEST_GENERATION_BRED);
        PlayerStat altGenerationsBred = alt.GetPlayerStat(PLAYER_STAT_TYPE.HIGHEST_GENERATION_BRED);

        if (altGenerationsBred.StatValue > generationsBred.StatValue)
        {
            Debug.Log("alt game save has higher generation Derps bred");
            return true;
        }
        else if (altGenerationsBred.StatValue < generationsBred.StatValue)
        {
            Debug.Log("current game save has higher generation Derps bred");
            return false;
        }

        // Total Cookies Baked
        PlayerStat totalCookiesBaked = g.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED);
        PlayerStat altTotalCookiesBaked = alt.GetPlayerStat(PLAYER_STAT_TYPE.TOTAL_COOKIES_PRODUCED);

        if (altTotalCookiesBaked.StatValue > totalCookiesBaked.StatValue)
        {
            Debug.Log("alt game save has more cookies baked");
            return true;
        }
        else if (altTotalCookiesBaked.StatValue < totalCookiesBaked.StatValue)
        {
            Debug.Log("alt game save has fewer cookies baked");
            return false;
        }

        Debug.Log("alt game matches current");
        return false;
    }
}
