/*
 * Wraps the raw JSON object of server-sent variables and exposes typed lookups with built-in
 * defaults. PlayerCache.StatusFromJson replaces or merges raw, and StatusReset sets it to null.
 * Each getter reads raw at the moment it is called, so merged values show up at once without
 * caching. Key spelling and case must match the server exactly. Some keys start with a capital
 * letter, such as "FreeChestResDropStartLevel" and "ChestNormalCostGoldLimit", and others do not.
 */
using System;
using UnityEngine;

using LitJson;

namespace BravelandOnline.Core {
    public sealed class PlayerCacheVars {
        public JObject raw { get; set; }

        /// <summary>
        /// The generic accessors pass straight through to raw with the caller's key and default.
        /// </summary>
        public bool Bool(string key, bool defaultValue = false) {
            return raw.Bool(key, defaultValue);
        }

        public JObject Object(string key) {
            return raw.Object(key);
        }

        public string String(string key) {
            return raw.String(key);
        }

        public int Int(string key, int defaultValue = 0) {
            return raw.Int(key, defaultValue);
        }

        // Variables

        public int aiBattleMinRound {
            // Each named variable falls back to its literal default when the key is absent from
            // raw.
            get { return this.raw.Int("aiBattleMinRound", 4); }
        }

        public float aiBattleGoldFactor {
            get { return this.raw.Float("aiBattleGoldFactor", 0.5f); }
        }

        public int unitRefillSlotsCount {
            // The server value is raised to at least UnitRefillSlotsCountDefault. A value of 3
            // gives 5, while 8 gives 8. The server can add slots but cannot remove any below the
            // default.
            get { return Mathf.Max(this.raw.Int("unitRefillSlotsCount", UnitRefillSlotsCountDefault), UnitRefillSlotsCountDefault); }
        }

        public bool unitRefillAllowOverbuy {
            // No explicit default is given, so this relies on the Bool helper's default argument.
            get { return this.raw.Bool("unitRefillAllowOverbuy"); }
        }

        public float arenaSphereDropProbability {
            get { return this.raw.Float("arenaSphereDropProbability", 0.3f); }
        }

        public int freeChestResDropStartLevel {
            get { return this.raw.Int("FreeChestResDropStartLevel", 6); }
        }

        public float freeChestResDropProbabilityInc {
            get { return this.raw.Float("FreeChestResDropProbabilityInc", 0.05f); }
        }

        public float freeChestResDropProbabilityMax {
            get { return this.raw.Float("FreeChestResDropProbabilityMax", 0.7f); }
        }

        public float remoteSpeedModeFactor {
            get { return this.raw.Float("remoteSpeedModeFactor", 1f); }
        }

        public float freeChestResDropProbabilityStart {
            get { return this.raw.Float("FreeChestResDropProbabilityStart", 0.3f); }
        }

        public float taskDiamondCostTimeFactor {
            get { return this.raw.Float("taskDiamondCostTimeFactor", 10f); }
        }

        public int everyNthCreature {
            get { return this.raw.Int("everyNthCreature", 10); }
        }

        public bool unitsRefillEnable {
            get { return this.raw.Bool("unitsRefillEnable", true); }
        }

        public bool clanHelpAvailable {
            get { return this.raw.Bool("clanHelpAvailable", false); }
        }

        public bool needFullArmy {
            get { return this.raw.Bool("needFullArmy", false); }
        }

        public int fullArmyAmount {
            get { return this.raw.Int("fullArmyAmount", 5); }
        }

        public int medalsToUnlock {
            get { return this.raw.Int("medalsToUnlock", 10); }
        }

        public int maxAmountMedals {
            get { return this.raw.Int("maxAmountMedals", 2); }
        }

        public int storyBattleLevelRestriction {
            get { return this.raw.Int("storyBattleLevelRestriction", 5); }
        }

        public float chestDuelCooldown {
            get { return this.raw.Float("chestDuelCooldown", 72000); }
        }

        public float refreshAmuletCooldown {
            // The default is 86400, which is 60*60*24.
            get { return this.raw.Float("refreshAmuletCooldown", 60 * 60 * 24); }
        }


        public int chestNormalCostGoldLimit {
            get { return this.raw.Int("ChestNormalCostGoldLimit", 50000); }
        }

        public int chestNormalCostDiamonds {
            get { return this.raw.Int("ChestNormalCostDiamonds", 30); }
        }

        public int creatureCommonMaxCost {
            get { return this.raw.Int("CreatureCommonMaxCost", 15); }
        }

        public int creatureRareMaxCost {
            get { return this.raw.Int("CreatureRareMaxCost", 30); }
        }

        public int creatureEliteMaxCost {
            get { return this.raw.Int("CreatureEliteMaxCost", 70); }
        }

        public int creatureLegendMaxCost {
            get { return this.raw.Int("CreatureLegendMaxCost", 150); }
        }

        public int maxNodeChecks {
            get { return this.raw.Int("maxNodeChecks", 2); }
        }

        public int itemLevelMinCraft {
            get { return this.raw.Int("itemLevelMinCraft", 19); }
        }

        public int raidbossCooldownMinutesPerDiamond {
            get { return this.raw.Int("raidbossCooldownMinutesPerDiamond", 10); }
        }

        public int maxCheckNodeLevel {
            get { return this.raw.Int("maxCheckNodeLevel", 10); }
        }

        public bool showEnemyRunes {
            get { return this.raw.Bool("showEnemyRunes", false); }
        }

        public bool showEnemyRating {
            get { return this.raw.Bool("showEnemyRating", false); }
        }

        /// <summary>
        /// Used as both the fallback and the lower bound for unitRefillSlotsCount.
        /// </summary>
        private const int UnitRefillSlotsCountDefault = 5;
    }
}
