/*
 * Builds the player's army for a random-dungeon battle from the units the player owns, rather than
 * from a fixed squad, and reports the battle to logs and the world map. The constructor runs
 * ConfigurePlayerArmy. It fills up to five slots through weighted random picks (AddSlots calling
 * GetUnit) and retries while the slots are too empty on average. It then puts shooters first,
 * builds a formation and scales each stack by morale. GetPlayerSlot serves slots through that
 * formation, and RefreshArmy re-reads the player's current unit counts while keeping the morale
 * values computed at build time.
 */
using RalteNex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
    public class RandomDungeonBattleConfiguration : DungeonBattleConfiguration

    {
        /// <summary>
        /// Upper bound on generated slots; GetUnit also uses it to count the still-empty slots for
        /// its star limit.
        /// </summary>
        private const int PlayerSquadSize = 5;

        /// <summary>
        /// Working record for one candidate creature during a single generation attempt; GetUnit
        /// removes an entry once it is picked, so no creature fills two slots.
        /// </summary>
        private struct UnitData
        {
            public CreatureMetadata meta;
            /// <summary>
            /// Pick weight: the owned amount as a percentage of the creature's maximum stack,
            /// rounded; an entry with weight 0 can never be picked.
            /// </summary>
            public int weight;
            public int amount;
        }

        private RandomDungeonData _randomDungeonData;
        /// <summary>
        /// Stays null until ConfigurePlayerArmy runs; GetPlayerSlot falls back to the base
        /// configuration while it is null.
        /// </summary>
        private List<BattleSlotConfiguration> _playerArmy = null;

        /// <summary>
        /// Morale per army slot, index-aligned with _playerArmy after sorting; RefreshArmy reuses
        /// these values.
        /// </summary>
        private int[] _unitsMorale;
        private Formation _playerFormation;

        /// <summary>
        /// _randomDungeonData must be assigned before ConfigurePlayerArmy, because every generation
        /// step reads its settings.
        /// </summary>
        public RandomDungeonBattleConfiguration(DungeonData data, RandomDungeonEvent ev, List<BattleSlotConfiguration> savedEnemy) :
            base(data, ev, savedEnemy)
        {
            _randomDungeonData = ev.randomData;
            ConfigurePlayerArmy();
        }

        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            if (_playerArmy == null)
                return base.GetPlayerSlot(index, out slot);

            // Positions outside the formation yield an empty slot and false.
            if (index < 0 || index >= _playerFormation.slotCount)
            {
                slot = new BattleSlotConfiguration();
                return false;
            }
            // The formation entry is an index into _playerArmy; a negative or too large index, or
            // a slot without a creature, also reports no slot.
            int slotIndex = _playerFormation[index];
            if (slotIndex >= 0 && slotIndex < _playerArmy.Count &&
                _playerArmy[slotIndex].creature)
            {
                slot = _playerArmy[slotIndex];
                return true;
            }
            slot = new BattleSlotConfiguration();
            return false;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            // Rewards use this dungeon's gold bonus coefficient; a win is also reported to the
            // platform extras manager.
            BattleConfiguration.ConfigureBattleResultBase(scene, _randomDungeonData.coeffBonusGold, 1);
            if (BattleResult.win)
            {
                GlobalSingleton<PlatformExtrasManager>.current.LogWinDungeon(_campaign, _battle);
            }

            // The world map is notified only while a battle scene exists and both the node and
            // event names are set, with the round count and the outcome.
            if (SingletonBehaviour<BattleScene>.current != null && !string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty(eventName))
            {
                string node = nodeName;
                string event_ = eventName;
                LitJson.JObject parameters = new LitJson.JObject(2);
                parameters.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
                parameters.Add("win", BattleResult.win);
                WorldMap.NotifyEvent(node, event_, parameters);
            }
        }

        public override void BattleStart(BattleScene scene)
        {
            LitJson.JObject parameters = new LitJson.JObject(4);
            parameters.Add("campaign", _campaign);
            parameters.Add("dungeon", _battle);
            parameters.Add("army", GetPlayerArmyLog1());
            parameters.Add("enemyArmy", GetEnemyArmyLog());
            Core.Player.current.LogAction("battle.random_dungeon.start", parameters);
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            LitJson.JObject parameters = new LitJson.JObject();
            parameters.Add("campaign", _campaign);
            parameters.Add("dungeon", _battle);
            FillBattleEndLog(scene, parameters);
            Core.Player.current.LogAction("battle.random_dungeon.end", parameters);

            Core.Player.current.needCheckNode = true;
            Core.Player.current.lastBattleWin = win;
        }

        /// <summary>
        /// Lists each army slot as class name and count; it needs _playerArmy built and every slot
        /// holding a creature.
        /// </summary>
        private LitJson.JArray GetPlayerArmyLog1()
        {
            var p = Core.Player.current;

            LitJson.JArray ret = new LitJson.JArray(this._playerArmy.Count);
            for (int i = 0; i < this._playerArmy.Count; i++)
            {
                ret.Add(new LitJson.JObject(2)
                {
                    {"id", this._playerArmy[i].creature.className},
                    {"count", this._playerArmy[i].count}
                }
                       );
            }
            return ret;
        }

        /// <summary>
        /// Each attempt rebuilds the candidate list and refills the army from empty. The loop stops
        /// once the slots are full enough on average, or after regenerationCount attempts, keeping
        /// the last attempt's army.
        /// </summary>
        void ConfigurePlayerArmy()
        {
            if (_playerArmy == null)
                _playerArmy = new List<BattleSlotConfiguration>(PlayerSquadSize);

            var rndValue = UnityEngine.Random.value;
            // Random.value lies in [0,1], and the side flips only when the roll exceeds
            // sideProbability. For example, with sideProbability 0.7 a roll of 0.8 gives the side
            // opposite the player's faction, while a roll of 0.4 keeps it.
            var isSideRandom = _randomDungeonData.sideProbability < rndValue;

            var isDarkFaction = Array.IndexOf(
                    Core.Tables.darkFactions, Core.Player.current.currentFaction.faction) != -1;
            var isDarkSide = isSideRandom ?
                !isDarkFaction :
                isDarkFaction;

            // Candidates are creatures from the chosen side's factions that the player has as an
            // available unit.
            var creatures = CreatureMetadata.FindFilterSortAvailable(
                a =>
                {
                    if (isDarkSide)
                        return Array.IndexOf(Core.Tables.darkFactions, a.faction)
                            != -1
                            && Core.Player.current.GetAvaliableUnit(a.className) != null;
                    else
                        return Array.IndexOf(Core.Tables.lightFactions, a.faction)
                            != -1
                            && Core.Player.current.GetAvaliableUnit(a.className) != null;
                    },
                null);

            for (int einit = 1; einit <= _randomDungeonData.regenerationCount; einit++)
            {
                // Rebuilt on each attempt because GetUnit removes picked entries. Weight example:
                // 30 owned of a maximum of 40 gives round(3000/40) = 75.
                var units = new List<UnitData>();
                for (int i = 0; i < creatures.Count; i++)
                {
                    var playerData = Core.Player.current.GetAvaliableUnit(creatures[i].className);
                    units.Add(new UnitData()
                    {
                        meta = creatures[i],
                        weight = Mathf.RoundToInt(playerData.amount * 100f / (creatures[i].GetMaxCreatures())),
                        amount = playerData.amount
                    });
                }

                // First pass: amountPlayerShooter shooter slots, then the remaining slots with
                // non-shooters; totalStars carries over through all four passes of the attempt.
                int restShooters = _randomDungeonData.amountPlayerShooter;
                int restQuads = PlayerSquadSize - restShooters;
                int countCreatures = 0; //количество палок
                int shooterCreaterure = 0;
                int totalStars = 0; //сумма звезд существ

                AddSlots(units, ref totalStars, true, ref shooterCreaterure, restShooters);
                AddSlots(units, ref totalStars, false, ref countCreatures, restQuads);

                // Slots left empty because a pass found no candidate; for example, two shooters
                // and two non-shooters placed leaves 1.
                int rest = Mathf.Max(0, PlayerSquadSize - shooterCreaterure - countCreatures);

                shooterCreaterure = 0;
                countCreatures = 0;

                // The gap is filled with non-shooters first, then shooters are requested for
                // whatever that left open. Both passes count into shooterCreaterure, so the second
                // request is rest minus what the first placed.
                AddSlots(units, ref totalStars, false, ref shooterCreaterure, rest);
                AddSlots(units, ref totalStars, true, ref shooterCreaterure, Mathf.Max(0, rest - shooterCreaterure));

                float averagePresent = 0;

                // Each slot adds its owned amount over the creature's maximum, capped at 1; for
                // example, 20 of 40 adds 0.5.
                for (int i = 0; i < _playerArmy.Count; i++)
                {
                    var playerData = Core.Player.current.GetAvaliableUnit(_playerArmy[i].creature.className);
                    averagePresent += (playerData.amount >= _playerArmy[i].creature.GetMaxCreatures()) ?
                        1 : (playerData.amount / (float)(_playerArmy[i].creature.GetMaxCreatures()));
                }

                // With no slots placed this divides by zero and gives NaN, which fails the
                // comparison below, so another attempt runs unless this was the last.
                averagePresent /= _playerArmy.Count;

                if (einit == _randomDungeonData.regenerationCount || averagePresent >= _randomDungeonData.fullnessPercent)
                    break;

                // Clearing keeps the next attempt from appending to a rejected army.
                _playerArmy.Clear();
            }
            // Puts shooters before non-shooters, so MakeFormation and the morale indices below
            // follow that order.
            _playerArmy.Sort((a, b) => (b.creature.creature.isShooter ? 1 : 0).CompareTo(a.creature.creature.isShooter ? 1 : 0));
            _playerFormation = MakeFormation(_playerArmy);

            // Allocated only once, sized to the slot count of the first built army.
            if (_unitsMorale == null)
                _unitsMorale = new int[_playerArmy.Count];
            // Morale is computed over the whole sorted army, with the Unknown faction, into one
            // entry per slot.
            CreatureMetadata.CalculateMorale(CreatureFaction.Unknown, _playerArmy, (i, set) => ((List<BattleSlotConfiguration>) set)[i].creature, _unitsMorale);
            for (int i = 0; i < _playerArmy.Count; ++i)
            {
                int morale = _unitsMorale[i];
                // Each count is replaced by the amount GetAmount derives from the slot's count and
                // that slot's morale.
                Core.PlayerUnitData playerData = new Core.PlayerUnitData(_playerArmy[i].creature.name, _playerArmy[i].count);
                _playerArmy[i] = new BattleSlotConfiguration {creature = _playerArmy[i].creature, count = playerData.GetAmount(morale)};
            }
        }

        /// <summary>
        /// Tries size picks and increments count for each one that succeeds; failed picks leave
        /// slots empty, which the caller measures afterwards.
        /// </summary>
        private void AddSlots(List<UnitData> units, ref int totalStars, bool isShooter, ref int count, int size)
        {
            for (int index = 0; index < size; index++)
            {
                BattleSlotConfiguration temp;
                if (GetUnit(units, ref totalStars, isShooter, out temp))
                {
                    _playerArmy.Add(temp);
                    count++;
                }
            }
        }

        /// <summary>
        /// Weighted roulette pick among units matching isShooter whose level fits the star limit:
        /// level + totalStars must not exceed 15 minus the number of empty slots. Example: with 2
        /// slots filled, 3 are empty, so with totalStars 6 a level-4 unit fits (10 &lt;= 12) and a
        /// level-7 unit does not.
        /// </summary>
        private bool GetUnit(List<UnitData> units, ref int totalStars, bool isShooter, out BattleSlotConfiguration slot)
        {
            // The candidate order is randomised on every call, and the weighted walk below follows
            // this order.
            Utilities.Shuffle(units);
            int totalWeight = 0;
            for (int i = 0; i < units.Count; i++)
            {
                int maxGold = PlayerSquadSize - _playerArmy.Count;
                if (units[i].meta.creature.isShooter == isShooter)
                    if (units[i].meta.level + totalStars <= 15 - maxGold)
                        totalWeight += units[i].weight;
            }

            // No eligible unit, or every eligible weight is zero: no slot.
            if (totalWeight == 0)
            {
                slot = new BattleSlotConfiguration();
                return false;
            }
            // Integer Range excludes totalWeight, so value falls in [0, totalWeight).
            int value = UnityEngine.Random.Range(0, totalWeight);

            for (int i = 0; i < units.Count; i++)
            {
                int maxGold = PlayerSquadSize - _playerArmy.Count;
                if (units[i].meta.creature.isShooter == isShooter)
                    if (units[i].meta.level + totalStars <= 15 - maxGold)
                    {
                        // A unit is taken once the remaining value drops below its weight. For
                        // example, with weights 75 and 25 and value 80: 80 is not below 75, so it
                        // drops to 5, and 5 is below 25, so the second unit is picked.
                        if (value < units[i].weight)
                        {
                            slot = new BattleSlotConfiguration()
                            {
                                creature = units[i].meta,
                                count = units[i].amount
                            };
                            // The picked level joins the star total for later picks, and the entry
                            // is removed so it cannot be picked again.
                            totalStars += units[i].meta.level;
                            units.RemoveAt(i);
                            return true;
                        }
                    }

                value -= units[i].weight;
            }
            slot = new BattleSlotConfiguration();
            return false;
        }

        /// <summary>
        /// Re-reads the player's current amount for each slot and reapplies the stored morale; it
        /// needs the army built and _unitsMorale at least as long as the army.
        /// </summary>
        public override void RefreshArmy()
        {
            for (int i = 0; i < _playerArmy.Count; ++i)
            {
                Core.PlayerUnitData playerData = Core.Player.current.GetAvaliableUnit(_playerArmy[i].creature.className);
                _playerArmy[i] = new BattleSlotConfiguration {creature = _playerArmy[i].creature, count = playerData.GetAmount(_unitsMorale[i])};
            }
        }
    }
}
