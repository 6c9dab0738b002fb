/*
 * Builds a chest reward of creatures: either one random unlocked creature of a given rareness, or
 * a given creature and amount. The constructors record whether the player's stack of that creature
 * is already at its maximum. Apply then swaps a full stack for one random common creature and
 * turns a creature the player lacks into a new unit, with an amount based on leadership. It adds
 * the units and puts new ones in the squad. isNew is set only in Apply, so GetComment and the log
 * report it only after Apply.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using PPTech;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultUnit : ChestResult
    {
        /// <summary>
        /// The share of the player's base leadership spent on a newly granted unit.
        /// </summary>
        public const float NewUnitFactor = 0.8f;

        /// <summary>
        /// Multipliers indexed by the creature rareness's integer value in the compensation
        /// calculation below.
        /// </summary>
        int[] coeffRareness = new int[] { 3, 5, 8, 12 };

        public ChestResultUnit(CreatureRareness rareness)
        {
            // Candidates are unlocked creatures of exactly this rareness, with minLevel at most
            // the player's level and a faction the player holds; if none exist, creature is null
            // and amount is 0, so isEmpty is true.
            List<CreatureMetadata> unit = CreatureMetadata.FindFilterSortUnlocked(
                c => c.minLevel <= Player.current.level && 
                    Player.current.GetFaction(c.faction) != null && 
                    c.rareness == rareness, 
                (a, b) => (int)a.rareness - (int)b.rareness);
            if (unit == null || unit.Count == 0)
            {
                creature = null;
                amount = 0;
                return;
            }

            creature = unit[Player.current.GetRandomValue(4, 0, unit.Count)];
            amount = 1;

            var playerUnit = Player.current.GetAvaliableUnit(creature.className);
            // A full stack means the player already holds at least GetMaxCreatures of this
            // creature.
            if (playerUnit != null && creature.GetMaxCreatures() <= playerUnit.amount)
            {
                isFullStack = true;
            }
            else
            {
                isFullStack = false;
            }
        }

        public ChestResultUnit(CreatureMetadata creature, int amount)
        {
            this.creature = creature;
            this.amount = amount;

            var playerUnit = Player.current.GetAvaliableUnit(this.creature.name);
            if (playerUnit != null && this.creature.GetMaxCreatures() <= playerUnit.amount)
            {
                isFullStack = true;
            }
            else
            {
                isFullStack = false;
            }
        }

        #region ChestResult Members

        public CreatureMetadata creature { get; set; }
        public int amount { get; set; }
        public bool isNew { get; set; }
        public bool isFullStack { get; set; }

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
            sprite.ChangeBundle(creature.iconSpriteBundle, creature.iconSprite);
        }

        public override void Apply()
        {
            // For a full stack, the reward becomes one random common creature; if none is found,
            // the original creature stays, still with amount 1.
            if (isFullStack)
            {
                CreatureMetadata metadata = GetRandomCommonCreature();
                if (metadata)
                {
                    creature = metadata as CreatureMetadata;
                }
                amount = 1;
            }

            if (Player.current.GetAvaliableUnit(creature.className) == null)
            {
                isNew = true;
                // A creature the player lacks is granted as a new unit: 0.8 times base leadership
                // divided by the creature's leadership, floored, and at least 1. Base leadership
                // 100 and creature leadership 6 give 13.
                amount = Mathf.Max(1, Mathf.FloorToInt(NewUnitFactor * Player.current.GetAttributeValue(PlayerAttribute.LeadershipBase) / creature.leadership));
            }
            Player.current.AddUnits(creature, amount, false);
            if (isNew)
            {
                Player.current.AddUnitToSquad(creature);
            }
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", "unit")
                .Add("isNew", isNew)
                .Add("unit", new JObject(2)
                    .Add("id", creature.className)
                    .Add("count", amount));
        }

        public override string GetComment()
        {
            if (isNew)
            {
                return Localization.GetMessage("ChestResult.New");
            }
            return "+" + amount;
        }

        public override void ConfigureBottomText(PPTextMesh text)
        {
            text.text = CreatureMetadata.GetRarenessLabel(creature.rareness);
        }

        public override void ConfigureBottomSprite(PPSprite sprite)
        {
        }


        public override bool isEmpty
        {
            get
            {
                return !creature;
            }
        }

        #endregion ChestResult Members

        private int GetСompensationForUnit()
        {
            return creature.leadership * amount * coeffRareness[(int)creature.rareness];
        }

        private CreatureMetadata GetRandomCommonCreature()
        {
            List<CreatureMetadata> commonCreatures = CreatureMetadata.FindFilterSortUnlocked(c =>
                c.rareness == CreatureRareness.Common && 
                c.minLevel <= Player.current.level && 
                Player.current.GetFaction(c.faction) != null, null);
            List<Unit> units = new List<Unit>();
            
            int totalWeigth = 0;
            for (int i = 0; i < commonCreatures.Count; i++)
            {
                // Weight is 100 divided by leadership with integer division, so cheaper creatures
                // come up more often: leadership 5 and 10 give weights 20 and 10, for a total of
                // 30.
                units.Add(new Unit() { meta = commonCreatures[i], weight = 100 / commonCreatures[i].leadership });
                totalWeigth += 100 / commonCreatures[i].leadership;
            }

            int result = UnityEngine.Random.Range(0, totalWeigth);

            // Walks the weights, subtracting each in turn; with a total of 30, a roll of 0 to 19
            // picks the first creature and 20 to 29 the second.
            for (int i = 0; i < units.Count; i++)
            {
                if (result < units[i].weight)
                {
                    return units[i].meta;
                }
                result -= units[i].weight;
            }

            // Reached only when every weight is 0 or the list is empty; an empty list returns
            // null.
            return units.Count == 0 ? null : units[units.Count - 1].meta;

        }


        struct Unit
        {
            public CreatureMetadata meta;
            public int weight;
        }
    }
}
