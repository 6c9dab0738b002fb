/*
 * Holds per-creature design data on each creature prefab (cost, leadership, level, faction,
 * profession, rareness, passives and unlock key), plus static tables and helpers for morale,
 * rareness labels and shop prices. EnsurePalette loads every prefab under Resources "Creatures"
 * once into a static array, and each lookup or list query calls it first and then scans that array
 * in load order. CheckUnlockedForPlayer builds on CheckAvailableForPlayer. Gold prices start from
 * GetCostPerOne, which GetCost sums and GetCurrentCost scales.
 */
#pragma warning disable 414, 168, 219
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FixMath.NET;
using LitJson;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex.Snippets;


public class CreatureMetadata : MonoBehaviour
{
    [NonSerialized] static CreatureMetadata[] _palette;

    public static readonly string[] ProfessionIcons =
    {
        "archer",
        "defender",
        "mage",
        "warrior"
    };


    /// <summary>
    /// A four-by-four table with exactly one 0.3 in each row and each column (rows 0 to 3 hold it
    /// in columns 2, 3, 1 and 0); every other entry is zero.
    /// </summary>
    public static readonly Fix64[,] ProfessionAttackBalance =
    {
        {Fix64.Zero,  Fix64.Zero,  0.3f.ToFix64(), Fix64.Zero},
        {Fix64.Zero,  Fix64.Zero,  Fix64.Zero,  0.3f.ToFix64()},
        {Fix64.Zero,  0.3f.ToFix64(), Fix64.Zero,  Fix64.Zero},
        {0.3f.ToFix64(),  Fix64.Zero,  Fix64.Zero,  Fix64.Zero}
    };

    public const int AvailableFactionsCount = 10;
    public static readonly string[] RarenessLabels =
    {
        "CreatureMetadata.Common",
        "CreatureMetadata.Rare",
        "CreatureMetadata.Elite",
        "CreatureMetadata.Legend",
        "CreatureMetadata.Event"
    };

    public static readonly CreatureFaction[] AvailableFactions =
    {
        CreatureFaction.Knights,
        CreatureFaction.Northern,
        CreatureFaction.Pirates,
        CreatureFaction.Rogues,
        CreatureFaction.Academy,
        CreatureFaction.Orcs,
        CreatureFaction.Undead,
        CreatureFaction.Elves,
        CreatureFaction.Demons,
        CreatureFaction.Dwarf
    };

    public const int RarenessCount = 5;

    public static readonly PlayerAttribute[] LeadershipAttributes =
    {
        PlayerAttribute.LeadershipArchers,
        PlayerAttribute.LeadershipDefenders,
        PlayerAttribute.LeadershipMages,
        PlayerAttribute.LeadershipWarriors
    };

    public const int ProfessionCount = 4;

    public static readonly string[] MoraleIcons =
    {
        "moral_minus_4",
        "moral_minus_3",
        "moral_minus_2",
        "moral_minus_1",
        "moral_zero",
        "moral_plus_1",
        "moral_plus_2",
        "moral_plus_3",
        "moral_plus_4"
    };

    public const int MoraleMax = 4;
    public const float MoraleForHero = 1f;
    public const float MoralePerFriend = 0f;
    public const float MoralePerEnemy = 1f;
    public const int MoraleCriticalPercent = 5;

    /// <summary>
    /// ApplyMoralePenalty reads this at index morale + 4, so morale -4 gives -0.35, -1 gives -0.07,
    /// and 0 or above gives no penalty.
    /// </summary>
    public static readonly float[] MoraleAmountPenalty =
    {
        -0.35f,
        -0.25f,
        -0.16f,
        -0.07f,

        0,

        0,
        0,
        0,
        0,
    };

    /// <summary>
    /// Fills target[i] with a morale from -4 to 4 for each slot. The length of target sets the slot
    /// count. creatureResolver maps (slot, creatureSet) to metadata, and null marks an empty slot,
    /// which gets 0. The resolver is called again for every pair of slots, up to n*n times for n
    /// slots, so it must give the same answer on each call.
    /// </summary>
    public static void CalculateMorale(CreatureFaction faction, object creatureSet, Func<int, object, CreatureMetadata> creatureResolver, int[] target)
    {
        for (var i = 0; i < target.Length; ++i)
        {
            var creature = creatureResolver(i, creatureSet);

            if (!creature)
            {
                target[i] = 0;
                continue;
            }

            var moraleSum = 0f;

            // The base term is how the given faction relates to this creature's own faction.
            moraleSum += Relations.GetValueOfRelationFactionAndCreature(faction, creature.faction);

            for (var j = 0; j < target.Length; ++j)
            {
                if (j == i)
                    continue;

                CreatureMetadata other;
                if (!(other = creatureResolver(j, creatureSet)))
                    continue;

                var moraleOther = Relations.GetValueOfRelation(creature.faction, other.faction);

                // While MoralePerFriend is 0, only hostile pairs change the sum: each other
                // creature at relation -1 lowers it by MoralePerEnemy.
                if (moraleOther < 0)
                {
                    moraleSum += moraleOther * MoralePerEnemy;
                }
                else if (moraleOther > 0)
                {
                    moraleSum += moraleOther * MoralePerFriend;
                }
            }

            // The cast truncates toward zero before clamping. Base 1 with three neighbours at -1
            // gives -2, and base 0 with six such neighbours gives -6, which is clamped to -4.
            target[i] = Mathf.Clamp((int)moraleSum, -MoraleMax, MoraleMax);
        }
    }

    public static int ApplyMoralePenalty(int amount, int morale)
    {
        // Scales amount by the penalty for this morale, truncates, keeps at least 1, and never
        // returns more than amount. For amount 10 at morale -4, 0.65 * 10 = 6.5 truncates to 6.
        // For amount 1 at morale -4, 0.65 truncates to 0 and is raised to 1. A morale outside
        // -4..5 indexes past the table and throws.
        return Mathf.Min(amount, Mathf.Max(1, (int)((1f + MoraleAmountPenalty[morale + 4]) * amount)));
    }

    public static string ColorRarenessText(CreatureRareness rareness, string text)
    {
        var color = CommonUI.current.GetRarenessColor(rareness, false);

        // When CommonUI has no colour for this rareness, the text comes back unchanged; otherwise
        // it is wrapped in a Unity rich-text colour tag.
        if (!color.HasValue)
            return text;

        return string.Format("<color=#{0}>{1}</color>", color.Value.ToHex(), text);
    }

    public static string GetRarenessLabel(CreatureRareness rareness)
    {
        // The label is chosen by the enum's integer value, which must stay within the five entries
        // of RarenessLabels.
        return ColorRarenessText(rareness, Localization.GetMessage(RarenessLabels[(int)rareness]));
    }

    public int leadership = 1;
    public int cost = 1;
    public int level = 1;
    public float coolness = 1f;
    public const int MaxCreatureLevel = 10;

    public string className;
    public string title { get { return Localization.GetMessage("Creatures." + className + ".Title"); } }
    public string description { get { return Localization.GetMessage("Creatures." + className + ".Description"); } }

    public PPSpriteBundle iconSpriteBundle;
    [PPSpriteProperty("@iconSpriteBundle")]
    public string iconSprite;

    public bool isBoss;
    public int minLevel;
    public CreatureRareness rareness;
    public CreatureFaction faction;
    public int factionOrder;
    public CreatureProfession profession;
    public CreatureGender gender;
    public CreaturePassive[] passives;
    public bool allowIgnoreProximity;
    public string unlockKey;

    Creature _creature;
    public Creature creature
    {
        // Looks up the Creature component on first use and caches it; the Unity null check repeats
        // the lookup if the cached component has been destroyed.
        get { return _creature != null ? _creature : (_creature = GetComponent<Creature>()); }
    }

    public static CreatureMetadata Find(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        EnsurePalette();

        // Matches the loaded prefab's object name, not className.
        for (var i = 0; i < _palette.Length; ++i)
            if (_palette[i].name == name)
                return _palette[i];

        return null;
    }

    static void EnsurePalette()
    {
        if (_palette != null)
            return;

        // Runs only while _palette is null. Each loaded GameObject contributes its
        // CreatureMetadata component, which is null for a prefab without one, and such entries are
        // logged as errors.
        var list = Resources.LoadAll("Creatures", typeof(GameObject));
        _palette = new CreatureMetadata[list.Length];

        for (var i = 0; i < list.Length; ++i)
        {
            var go = (GameObject) list[i];
            _palette[i] = go.GetComponent<CreatureMetadata>();
        }

        foreach (var m in _palette)
        {
            if (m == null)
            {
                Debug.LogError("pallete has null");
            }
        }
    }

    public static List<CreatureMetadata> GetAllByLevel(int level)
    {
        var creatures = new List<CreatureMetadata>(CreatureMetadata.MaxCreatureLevel);

        EnsurePalette();

        for (var i = 0; i < _palette.Length; ++i)
        {
            var meta = _palette[i];

            // Bosses and creatures of faction Unknown never appear in this list.
            if (meta.isBoss || meta.faction == CreatureFaction.Unknown)
                continue;

            if (meta.level != level)
                continue;

            creatures.Add(meta);
        }

        return creatures;
    }

    public static List<CreatureMetadata> GetUnlockedFromFactionOrdered(CreatureFaction faction)
    {
        var creatures = new List<CreatureMetadata>(CreatureMetadata.MaxCreatureLevel);

        EnsurePalette();

        for (var i = 0; i < _palette.Length; ++i)
        {
            var meta = _palette[i];

            if (meta.faction == faction && meta.CheckUnlockedForPlayer())
            {
                creatures.Add(meta);
            }
        }

        // Ordered by minLevel, with the factionOrder comparison given to Utilities.IfZero for the
        // tie case.
        creatures.Sort((x, y) => Utilities.IfZero(x.minLevel.CompareTo(y.minLevel), x.factionOrder.CompareTo(y.factionOrder)));

        return creatures;
    }

    public static List<CreatureMetadata> FindFilterSortUnlocked(Predicate<CreatureMetadata> filter, Comparison<CreatureMetadata> sort)
    {
        EnsurePalette();

        var unlockedCount = 0;

        // Works in two passes: the first counts matches to size the list and the second fills it,
        // so filter runs twice for each unlocked creature. A null filter accepts every creature,
        // and a null sort keeps palette order.
        for (var i = 0; i < _palette.Length; ++i)
        {
            if (_palette[i].CheckUnlockedForPlayer())
            {
                if (filter == null || filter(_palette[i]))
                {
                    unlockedCount++;
                }
            }
        }

        var output = new List<CreatureMetadata>(unlockedCount);

        for (var i = 0; i < _palette.Length; ++i)
        {
            if (_palette[i].CheckUnlockedForPlayer())
            {
                if (filter == null || filter(_palette[i]))
                {
                    output.Add(_palette[i]);
                }
            }
        }

        if (sort != null)
            output.Sort(sort);

        return output;
    }

    public static List<CreatureMetadata> FindFilterSortAvailable(Predicate<CreatureMetadata> filter, Comparison<CreatureMetadata> sort)
    {
        EnsurePalette();

        var availableCount = 0;

        // Uses the same two-pass scheme as FindFilterSortUnlocked, but gated only by
        // CheckAvailableForPlayer.
        for (var i = 0; i < _palette.Length; ++i)
        {
            if (_palette[i].CheckAvailableForPlayer())
            {
                if (filter == null || filter(_palette[i]))
                {
                    availableCount++;
                }
            }
        }

        var output = new List<CreatureMetadata>(availableCount);

        for (var i = 0; i < _palette.Length; ++i)
        {
            if (_palette[i].CheckAvailableForPlayer())
            {
                if (filter == null || filter(_palette[i]))
                {
                    output.Add(_palette[i]);
                }
            }
        }

        if (sort != null)
            output.Sort(sort);

        return output;
    }

    public bool CheckAvailableForPlayer()
    {
        // A negative factionOrder hides a creature just as being a boss or having faction Unknown
        // does.
        return faction != CreatureFaction.Unknown && !isBoss && factionOrder >= 0;
    }

    public bool CheckUnlockedForPlayer()
    {
        if (!CheckAvailableForPlayer())
            return false;

        if (!unlockKey.IsNullOrWhiteSpace())
        {
            var player = GlobalSingleton<Player>.current;

            var pudata = player.GetAvaliableUnit(className);

            // Owning at least one of this unit returns true at once, skipping the faction check
            // below; otherwise the player's cached variable named by unlockKey must be true.
            if (pudata != null && pudata.amount > 0)
                return true;

            if (!player.cache.vars.Bool(unlockKey, false))
                return false;
        }

        // Tables.Factions is indexed by the faction's integer value. A faction with a non-blank
        // unlockKey also requires the player to own that faction.
        var factionPlayer = Tables.Factions[(int)faction];

        if (!factionPlayer.unlockKey.IsNullOrWhiteSpace())
        {
            if (GlobalSingleton<Player>.current.GetFaction(faction) == null)
            {
                return false;
            }
        }

        return true;
    }

    public int GetCostDiamond(int currentCount)
    {
        if (currentCount < 0)
            currentCount = 0;

        var mulCost = Player.current.cache.creatureDiamondsStore != null ? Player.current.cache.creatureDiamondsStore.Float("costFactor", 1f) : 1f;

        // Example: leadership 10, costFactor 1, base 2, increment 0.5 and currentCount 4 give 10 *
        // (2 + 4 * 0.5) = 40. Without a creatureDiamondsStore the factor is 1.
        return Mathf.RoundToInt((mulCost * leadership) * (Tables.StoreUnitCoefBase[(int)rareness] + currentCount * Tables.StoreUnitCoefInc[(int)rareness]));
    }

    /// <summary>
    /// Prices the next single unit in gold. It takes GetCost for the owned count, multiplies it by
    /// the rarity, increment, shortage and excess coefficients, floors the result, and passes it to
    /// Utilities.CeilTo with 100. It returns 0 when there is no Creature component, and ownership
    /// is looked up by the Creature's object name.
    /// </summary>
    public int GetCurrentCost(int startAmount = 1, int amount = 1)
    {
        if (!creature)
            return 0;

        PlayerUnitData playerUnitData = Player.current.GetAvaliableUnit(creature.name);
        int amountTotal = playerUnitData != null ? playerUnitData.amount : 0;

        float coeffIncludedGold = CoeffGoldRarityBase();
        float incMul = 1 + (startAmount - amount) * CoeffGoldInc();

        float shortLeadCoef = 1f;
        float exceedLeadCoef = 1f;
        if (creature && creature.metadata)
        {
            int possibleLeadership = playerUnitData != null ? creature.metadata.leadership * playerUnitData.amount : 0;
            int playerLeadership = Player.current.GetLeadership(creature.metadata.profession);
            int playerLeadershipOkay = playerUnitData != null ? playerLeadership / creature.metadata.leadership * creature.metadata.leadership : 0;

            // Applies when owned leadership reaches the player's leadership rounded down to a
            // multiple of this unit's leadership. Example: excess coefficient 1.2, owned 600 and
            // player 400 give power 1 and a result of 1.2 + 0.2 = 1.4. Power is capped at 3 and
            // can be slightly negative.
            if (playerUnitData != null && possibleLeadership >= playerLeadershipOkay)
            {
                float power = (possibleLeadership - playerLeadership) / 200f;
                power = Mathf.Min(power, 3);
                float cMax = Player.current.UnitShopGoldCoefExceed() - 1;
                exceedLeadCoef = Player.current.UnitShopGoldCoefExceed() + cMax * power;
            }
        }

        float startLeadCoef = Player.current.UnitShopGoldCoefGlobalEarly();
        // Legend creatures skip this block unless the legend-trim flag is on.
        if (Player.current.UnitShopGoldCoefLegendTrim() || rareness != CreatureRareness.Legend)
        {
            int possibleLeadership = amountTotal * leadership;
            // At or below the start threshold, the rarity coefficient is capped at 1 and the early
            // coefficient is used in full.
            if (possibleLeadership <= Player.current.UnitShopGoldCoefLeadStart())
            {
                if (coeffIncludedGold > 1f)
                {
                    coeffIncludedGold = 1f;
                }
                shortLeadCoef = startLeadCoef;
            } 
            else if (Player.current.UnitShopGoldCoefLeadFull() > Player.current.UnitShopGoldCoefLeadStart())
            {
                // Between start and full, both coefficients move linearly toward their full
                // values. Example: start 100, full 300 and owned 200 give power 0.5, so an early
                // coefficient of 0.5 becomes 0.75 and a rarity coefficient of 1.4 becomes 1.2. If
                // full does not exceed start, neither coefficient changes.
                float power = possibleLeadership - Player.current.UnitShopGoldCoefLeadStart();
                power /= Player.current.UnitShopGoldCoefLeadFull() - Player.current.UnitShopGoldCoefLeadStart();
                power = Mathf.Min(1, power);

                if (coeffIncludedGold > 1)
                {
                    coeffIncludedGold = 1 + (coeffIncludedGold - 1) * power;
                }
                shortLeadCoef = startLeadCoef + (1 - startLeadCoef) * power;
            }
        }

        // This is the base price of the unit that follows the ones already owned.
        int cost = GetCost(amountTotal, 1);
        cost = Mathf.FloorToInt(cost * shortLeadCoef * incMul * coeffIncludedGold * exceedLeadCoef);

        return Utilities.CeilTo(cost, 100);
    }

    private float CoeffGoldInc()
    {
        if (creature == null)
            return 1f;

        float mul = 1f;
        switch (rareness)
        {
            case CreatureRareness.Common:
                mul = Player.current.UnitShopGoldCoefIncCommon();
                break;
            case CreatureRareness.Rare:
                mul = Player.current.UnitShopGoldCoefIncRare();
                break;
            case CreatureRareness.Elite:
                mul = Player.current.UnitShopGoldCoefIncElite();
                break;
            case CreatureRareness.Legend:
                mul = Player.current.UnitShopGoldCoefIncLegend();
                break;
            default:
                break;
        }
        return mul;
    }

    private float CoeffGoldRarityBase()
    {
        if (creature == null)
            return 1f;

        float mul = 1f;
        switch (rareness)
        {
            case CreatureRareness.Common:
                mul = Player.current.UnitShopGoldCoefBaseCommon();
                break;
            case CreatureRareness.Rare:
                mul = Player.current.UnitShopGoldCoefBaseRare();
                break;
            case CreatureRareness.Elite:
                mul = Player.current.UnitShopGoldCoefBaseElite();
                break;
            case CreatureRareness.Legend:
                mul = Player.current.UnitShopGoldCoefBaseLegend();
                break;
            default:
                break;
        }
        return mul;
    }

    public int GetCost(int currentCount, int amount)
    {
        // An amount of zero or less costs nothing, and a negative currentCount counts as 0.
        if (amount <= 0)
            return 0;

        if (currentCount < 0)
            currentCount = 0;

        int cost = 0;
        // Sums the positions from currentCount to currentCount + amount - 1; currentCount 2 with
        // amount 3 sums positions 2, 3 and 4.
        for (int i = currentCount; i <= currentCount + amount - 1; ++i)
            cost += GetCostPerOne(i);

        return cost;
    }

    public int GetMaxCreatures()
    {
        // Integer division drops the remainder: player leadership 95 with unit leadership 10 gives
        // 9. A unit leadership of 0 throws.
        return Player.current.GetLeadership(profession) / leadership;
    }

    public string GetAmountLabel(int amount, string positiveColor = "#43e75e", string neutralColor = "#ff9955", bool showPlus = true)
    {
        int max = GetMaxCreatures();
        // At or above the maximum, the coloured part shows the maximum, plus "+" when exceeding
        // with showPlus set: amount 12 with max 9 gives "9+"/9.
        if (amount >= max)
        {
            return string.Format("<color={2}>{0}{1}</color>/{0}", max.ToString(), showPlus && amount > max ? "+" : string.Empty, positiveColor);
        }
        return string.Format("<color={2}>{0}</color>/{1}", amount.ToString(), max.ToString(), neutralColor);
    }

    private int GetCostPerOne(int currentCount)
    {
        // Makes the position one-based, so position 0 is priced as the first unit.
        currentCount++;

        Player player = GlobalSingleton<Player>.current;
        float baseCost = player.LeadershipToUnitCostBase() * leadership * coolness * currentCount;
        baseCost *= leadership * 0.1f;
        float inc = 1 + player.LeadershipToUnitCostIncrement() * currentCount * leadership * coolness / 1000;
        // Cost grows with the square of leadership and linearly with position, is multiplied by an
        // increment factor, and is floored to a multiple of 5. Example: base 10, leadership 10,
        // coolness 1, first unit: 10 * 10 * 1 * 1 * 1 = 100, and an increment of 5 gives 1.05, so
        // the cost is 105.
        return Mathf.FloorToInt(baseCost * inc / 5) * 5;
    }
}
