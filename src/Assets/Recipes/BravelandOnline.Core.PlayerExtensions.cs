/*
 * Derives player limits and tuning values. Rune and recovery counts come from learned spells.
 * Level caps, XP factors, unit-shop pricing coefficients, item cost scaling and map difficulty
 * come from the "restrictions" object in the player's cached vars. Each restriction getter looks
 * that object up again on every call and falls back to a hard-coded default when the object or its
 * key is absent, so a player without these settings still gets usable values. The rune methods
 * build on each other: GetMaxRuneRecoveryRound calls GetMaxRunes, which calls
 * GetLearnedSpellCount, which asks the provider for its spell name table and checks each spell's
 * availability.
 */
using System;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
  public static class PlayerExtensions
  {
    /// <summary>
    /// Key of the JSON object in player.cache.vars that holds all the tuned limits read below.
    /// </summary>
    private static string s_Restrictions = "restrictions";
    /// <summary>
    /// Key of a separate object that maps creature class names to a bool flag, read only by
    /// UpComingCreature.
    /// </summary>
    private static string s_UpComing = "upcomingCreature";

    /// <summary>
    /// Starts from a base of 10 runes and adds one per learned spell, so 4 learned spells give 14.
    /// A null provider gets the base 10.
    /// </summary>
    public static int GetMaxRunes(this ISpellProvider player)
    {
      int result = 10;
      if (player != null)
        result += player.GetLearnedSpellCount();
      return result;
    }

    /// <summary>
    /// Starts at 4 rounds and adds one for every two runes past 11, using integer division that
    /// truncates toward zero. So 10, 11 or 12 runes give 4, 13 or 14 give 5, and 15 gives 6. For 10
    /// runes, (-1)/2 is 0, so the minimum stays at 4.
    /// </summary>
    public static int GetMaxRuneRecoveryRound(this ISpellProvider player)
    {
      return 3 + (player.GetMaxRunes() - 10 - 1) / 2 + 1;
    }

    /// <summary>
    /// Walks every name in the provider's grouped name table and counts those for which the
    /// provider returns an available spell. A null table yields 0, and a name listed twice is
    /// counted twice.
    /// </summary>
    public static int GetLearnedSpellCount(this ISpellProvider player)
    {
      int result = 0;
      string[][] spellNames = player.GetSpellNames();
      if (spellNames != null)
      {
        for (int i = 0, iMax = spellNames.Length; i < iMax; i++)
        {
          for (int j = 0, jMax = spellNames[i].Length; j < jMax; j++)
          {
            if (player.GetAvailableSpell(spellNames[i][j]) != null)
              ++result;
          }
        }
      }
      return result;
    }
    /// <summary>
    /// The getters below share one shape: the second argument to Int, Float or Bool is passed as
    /// the fallback, and the same literal is returned when there is no restrictions object. Each
    /// default therefore appears twice, and both copies must change together.
    /// </summary>
    public static int GetMaxLevel(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("maxLevel", 20) : 20;
    }
    public static int GetPrimaryMaxLevel(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("primaryMaxLevel", 15) : 15;
    }
    public static int GetSecondaryMaxLevel(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("secondaryMaxLevel", 20) : 20;
    }
    /// <summary>
    /// The primary XP factor has separate start and end values, defaulting to 1 and 0.5; this file
    /// only supplies the two values.
    /// </summary>
    public static float PrimaryXPFactorStart(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("primaryXPFactorStart", 1f) : 1f;
    }
    public static float PrimaryXPFactorEnd(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("primaryXPFactorEnd", 0.5f) : 0.5f;
    }

    public static float SecondaryXPFactor(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("secondaryXPFactor", 0.005f) : 0.005f;
    }

    /// <summary>
    /// Scales a recipe's base cost by a per-item factor from restrictions.itemsCostFactor, an
    /// object keyed by the item's class name. The factor is used only when that value is a JSON
    /// object and the recipe has an item; otherwise the base cost is returned unchanged. A class
    /// name with no entry gets factor 1. Mathf.RoundToInt rounds halves to even, so base 150 with
    /// factor 1.25 gives 187.5, returned as 188.
    /// </summary>
    public static int UpdateCostItem(this Player player, CraftingRecipeItemBase recipe)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      JValue factorCost;
      if (restrictions != null && recipe.item != null && restrictions.TryGetValue("itemsCostFactor", out factorCost) && factorCost.ValueType == JValueType.Object)
        return Mathf.RoundToInt(recipe.baseCost.value * factorCost.Float(recipe.item.className, 1f));
      return recipe.baseCost.value;
    }

    /// <summary>
    /// A leadership-to-unit-cost pair whose defaults are a base of 0.4 and an increment of 0.1.
    /// </summary>
    public static float LeadershipToUnitCostBase(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("leadershipToUnitCostBase", 0.4f) : 0.4f;
    }
    public static float LeadershipToUnitCostIncrement(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("leadershipToUnitCostIncrement", 0.1f) : 0.1f;
    }
    /// <summary>
    /// The start and full leadership thresholds for the gold coefficient default to 1500 and 2000.
    /// </summary>
    public static int UnitShopGoldCoefLeadStart(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("unitShopGoldCoefLeadStart", 1500) : 1500;
    }
    public static int UnitShopGoldCoefLeadFull(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("unitShopGoldCoefLeadFull", 2000) : 2000;
    }
    /// <summary>
    /// The three crop percentages default to 0.35, 0.6 and 0.85, rising in step.
    /// </summary>
    public static float UnitShopCountCropByUnitPercent1(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopCountCropByUnitPercent1", 0.35f) : 0.35f;
    }
    public static float UnitShopCountCropByUnitPercent2(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopCountCropByUnitPercent2", 0.6f) : 0.6f;
    }
    public static float UnitShopCountCropByUnitPercent3(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopCountCropByUnitPercent3", 0.85f) : 0.85f;
    }
    /// <summary>
    /// The two leadership thresholds for extra shop creatures default to 2000 and 4000.
    /// </summary>
    public static int UnitShopCountMoreCreaturesOnLead1(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("unitShopCountMoreCreaturesOnLead1", 2000) : 2000;
    }
    public static int UnitShopCountMoreCreaturesOnLead2(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Int("unitShopCountMoreCreaturesOnLead2", 4000) : 4000;
    }
    /// <summary>
    /// The only bool restriction; it is false by default and also when restrictions are missing.
    /// </summary>
    public static bool UnitShopGoldCoefLegendTrim(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Bool("unitShopGoldCoefLegendTrim", false) : false;
    }
    public static float UnitShopGoldCoefGlobalEarly(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefGlobalEarly", 0.4f) : 0.4f;
    }
    /// <summary>
    /// The base gold coefficients per tier default to 1, 1, 1.5 and 2.5 for common, rare, elite and
    /// legend.
    /// </summary>
    public static float UnitShopGoldCoefBaseCommon(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefBaseCommon", 1f) : 1f;
    }
    public static float UnitShopGoldCoefBaseRare(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefBaseRare", 1f) : 1f;
    }
    public static float UnitShopGoldCoefBaseElite(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefBaseElite", 1.5f) : 1.5f;
    }
    public static float UnitShopGoldCoefBaseLegend(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefBaseLegend", 2.5f) : 2.5f;
    }
    /// <summary>
    /// The per-tier increments default to 0.6, 0.7, 0.8 and 0.9, in the same tier order as the base
    /// coefficients.
    /// </summary>
    public static float UnitShopGoldCoefIncCommon(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefIncCommon", 0.6f) : 0.6f;
    }
    public static float UnitShopGoldCoefIncRare(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefIncRare", 0.7f) : 0.7f;
    }
    public static float UnitShopGoldCoefIncElite(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefIncElite", 0.8f) : 0.8f;
    }
    public static float UnitShopGoldCoefIncLegend(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefIncLegend", 0.9f) : 0.9f;
    }
    public static float UnitShopGoldCoefExceed(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      return restrictions != null ? restrictions.Float("unitShopGoldCoefExceed", 1.5f) : 1.5f;
    }
    /// <summary>
    /// Reads the "upcomingCreature" object rather than restrictions. Returns false for a class name
    /// with no entry, or when that object is absent.
    /// </summary>
    public static bool UpComingCreature(this Player player, string className)
    {
      JObject upcoming = player.cache.vars.Object(s_UpComing);
      return upcoming != null ? upcoming.Bool(className, false) : false;
    }

    /// <summary>
    /// Assigns every field of the local difficulty value, as C# requires before the value can be
    /// returned. When restrictions or the keys are missing, the start and finish node names are
    /// null and all three factors are 1.
    /// </summary>
    public static PlayerWorldMapDifficulty MapDifficulty(this Player player)
    {
      JObject restrictions = player.cache.vars.Object(s_Restrictions);
      PlayerWorldMapDifficulty difficulty;
      difficulty.startNode = restrictions != null ? restrictions.String("nodeDifficultyStart") : null;
      difficulty.startFactor = restrictions != null ? restrictions.Float("nodeDifficultyStartFactor", 1) : 1;
      difficulty.finishNode = restrictions != null ? restrictions.String("nodeDifficultyFinish") : null;
      difficulty.finishFactor = restrictions != null ? restrictions.Float("nodeDifficultyFinishFactor", 1) : 1;
      difficulty.beforeFactor = restrictions != null ? restrictions.Float("nodeDifficultyBeforeFactor", 1) : 1;
      return difficulty;
    }
  }
}
