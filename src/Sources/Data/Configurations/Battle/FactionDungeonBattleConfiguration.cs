/*
 * Configures a faction dungeon battle: rewards come from the base calculation with the faction
 * gold coefficient, wins are logged and reported to the world map, and start and end are logged as
 * faction dungeon actions. When the player side is created, its hero becomes a common hero of the
 * event's starting faction carrying the faction spells the player owns. Creating that hero sets
 * _isStarted, and player slot requests after that take the unit amount for 1 instead of the picked
 * unit's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravelandOnline.Core;
using JsonObject = LitJson.JObject;
using JsonValue = LitJson.JValue;
using UnityEngine;
using PPTech;
using RalteNex;

namespace BravelandOnline
{
    public class FactionDungeonBattleConfiguration : DungeonBattleConfiguration
    {
        private const int PlayerSquadSize = 5;

        private FactionDungeonData _factionDungeonData;
        private DungeonData _data;
        private FactionDungeonEvent _event;

        /// <summary>
        /// False until the player's hero is configured; switches the amount argument in
        /// GetPlayerSlot.
        /// </summary>
        private bool _isStarted;

        public FactionDungeonBattleConfiguration(DungeonData data, FactionDungeonEvent ev, List<BattleSlotConfiguration> savedEnemy) : base(data, ev, savedEnemy)
        {
            _factionDungeonData = ev.factionData;
            _data = data;
            _event = ev;
            _isStarted = false;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            ConfigureBattleResultBase(scene, _factionDungeonData.coeffBonusGold);
            if (BattleResult.win)
            {
                GlobalSingleton<PlatformExtrasManager>.current.LogWinDungeon(_campaign, _battle);
            }

            // The round count and outcome reach the world map only when a battle scene exists and
            // both names are set.
            if (SingletonBehaviour<BattleScene>.current != null && !String.IsNullOrEmpty(nodeName)
                && !String.IsNullOrEmpty(eventName))
            {
                string node = nodeName;
                string evName = eventName;

                JsonObject record = new JsonObject(2);
                record.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
                record.Add("win", BattleResult.win);

                WorldMap.NotifyEvent(node, evName, record);
            }
        }
		public override void BattleStart(BattleScene scene)
		{
			JsonObject log = new JsonObject (4);
			log.Add ("campaign", _campaign);
			log.Add ("dungeon", _battle);
			log.Add ("army", BattleConfiguration.GetPlayerArmyLog ());
			log.Add ("enemyArmy", GetEnemyArmyLog ());

			Player.current.LogAction("battle.faction_dungeon.start", log);
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			JsonObject log = new JsonObject();
			log.Add("campaign", _campaign);
			log.Add("dungeon", _battle);
			BattleConfiguration.FillBattleEndLog (scene, log);

			Player.current.LogAction("battle.faction_dungeon.end", log);
			Player.current.needCheckNode = true;
			Player.current.lastBattleWin = win;
        }

        /// <summary>
        /// Only a player-side BattlePlayer gets the faction hero; every other result is returned as
        /// the base created it.
        /// </summary>
        public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            BattlePlayerBase result = base.CreateBattlePlayer(location, host);

            if (result && result.side == PlayerSide.Player)
            {
                BattlePlayer player = result as BattlePlayer;
                if (player)
                {
                    ChallengeHeroData heroData = new ChallengeHeroData();
                    // The skin id is the faction enum name with Common appended.
                    heroData.skinId = _event.startBattleFaction.ToString() + "Common";
                    heroData.indexFactions = (int)_event.startBattleFaction;

                    // Walks the faction's table of spell names and keeps each spell the player has
                    // available, copying its name, level and slice count.
                    string[][] tmp = Tables.Factions[(int)_event.startBattleFaction].spellsName;
                    List<SimpleSpellData> availableSpells = new List<SimpleSpellData>();
                    for (int i = 0; i < tmp.Length; i++)
                    {
                        for (int j = 0; j < tmp[i].Length; j++)
                        {
                            PlayerSpellData spell = Player.current.GetAvailableSpellNew(tmp[i][j]);
                            if (spell != null)
                            {
                                availableSpells.Add(new SimpleSpellData(spell.name, spell.level, spell.sliceCount));
                            }
                        }
                    }
                    heroData.spell = availableSpells.ToArray();

                    heroData.dataPlayer = _data;

                    player.SetPlayerProvider(heroData);

                    _isStarted = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the base slot but overrides its count with the picked unit's amount; returns early
        /// when the base has no slot.
        /// </summary>
        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            bool result = base.GetPlayerSlot(index, out slot);
            if (!result)
                return result;

            int type;
            PlayerUnitData data = Player.current.GetPickedUnit(index, out type);
            slot.count = data.GetAmount(_isStarted ? 1 : type);

            return result;
        }
    }
}
