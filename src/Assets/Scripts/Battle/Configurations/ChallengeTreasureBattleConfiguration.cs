/*
 * Configures one stage of a treasure challenge, where _numBattle picks the entry of data.challenge
 * that supplies the enemy army. The constructor takes the scene and the node and event names from
 * the event when one is given. Auto battle is disallowed and AI battle is allowed. Gold is scaled
 * by the data's coefficient, loot from data.loot is attached through ItemResourcesBattleScript at
 * awake, and the start, end and auto logs record the stage number and the enemy army.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class ChallengeTreasureBattleConfiguration : BattleConfiguration
	{
		private float _coeffGold;
        private ChallengeTreasureData _data;
        private int _numBattle;

		public ChallengeTreasureBattleConfiguration (ChallengeTreasureData data, ChallengeTreasureEvent ev, int numBattle)
		{
            // Without an event, or with a blank arena, the scene is "battle"; without an event,
            // nodeName and eventName are not set here.
            scene = (ev && !PPText.IsNullOrWhiteSpace(ev.arena)) ? ev.arena : "battle";
            _data = data;
            _numBattle = numBattle;
            _coeffGold = data.coeffGold;
            if(ev)
            {
                nodeName = ev.node.name;
                eventName = ev.name;
            }
		}

		public override bool isAutoBattleAllowed
		{
			get
			{
				return false;
			}
		}

        public override bool isAiBattleAllowed { get { return true; } }

        public override String category { get { return "PvE"; } }

        public override bool GetEnemySlot (int slotIndex, out BattleSlotConfiguration slot)
		{
            // Enemies come from the stage selected by _numBattle, and slotIndex indexes that
            // stage's enemy array directly.
            ChallengeTreasureDataEnemy[] enemies = this._data.challenge[this._numBattle].enemies;
			if (slotIndex >= 0 && slotIndex < enemies.Length && !String.IsNullOrEmpty(enemies[slotIndex].id)
                && enemies[slotIndex].count > 0)
			{
                slot.creature = CreatureMetadata.Find(enemies[slotIndex].id);
                slot.count = enemies[slotIndex].count;
                // A valid-looking entry still reports false if its id does not resolve to a
                // creature.
                return (UnityEngine.Object)slot.creature != (UnityEngine.Object)null;
			}
			slot = new BattleSlotConfiguration();
			return false;
		}

		public override void ConfigureBattleResult (BattleScene scene)
		{
			ConfigureBattleResultBase (scene, this._coeffGold);
		}

		public override void GetPossibleItemResources (List<string> target)
		{
            if (this._data.loot == null)
				return;
            // Grows the list once before appending loot ids, which may repeat.
            if (target.Capacity < target.Count + this._data.loot.items.Count)
                target.Capacity = target.Count + this._data.loot.items.Count;
            for (int i = 0; i < this._data.loot.items.Count; i++)
                target.Add(Tables.ItemResources [this._data.loot.items[i].itemResourceIndex].Id);
		}

		public override void AwakeBattleScene (BattleScene scene)
		{
			base.AwakeBattleScene (scene);

            // The loot script is added only when the data has loot, matching
            // GetPossibleItemResources.
            if (this._data.loot != null)
			{
				ItemResourcesBattleScript component = scene.gameObject.AddComponent<ItemResourcesBattleScript> ();
                component.lootConfig = this._data.loot;
			}
		}

		public override void BattleStart (BattleScene scene)
		{
			var log = new JObject (4) {
				{ "node", nodeName },
				{ "num", _numBattle },
				{ "army", GetPlayerArmyLog () },
				{ "enemyArmy", GetEnemyArmyLog () },
			};
			GlobalSingleton<Player>.current.LogAction ("battle.challenge.treasure.start", log);
		}

        /// <summary>
        /// Lists entries with an id and a positive count; unlike GetEnemySlot, it does not check
        /// that the id resolves to a creature.
        /// </summary>
        private JValue GetEnemyArmyLog()
        {
            var enemies = _data.challenge[_numBattle].enemies;
            var log = new JArray();
            for (int i = 0; i < enemies.Length; ++i)
            {
                if (!String.IsNullOrEmpty(enemies[i].id) && enemies[i].count > 0)
                {
                    log.Add(new JObject(2)
                    {
                        {"id", enemies[i].id},
                        {"count", enemies[i].count},
                    });
                }
            }
            return log;
        }
		
        public override String FillAutoBattleLog (LitJson.JObject log)
		{
			log ["node"] = nodeName;
			log ["num"] = _numBattle;
			log ["army"] = GetPlayerArmyLog ();
            log["enemyArmy"] = GetEnemyArmyLog();
			return "battle.challenge.treasure.auto";
		}

		public override void BattleEnd (BattleScene scene, bool win)
		{
			var log = new JObject (4){
				{ "node", nodeName },
                { "num", _numBattle },
			};
			FillBattleEndLog (scene, log);
			GlobalSingleton<Player>.current.LogAction ("battle.campaign.treasure.end", log);

			// Flags the current player so the map node is re-checked with the outcome after the
			// battle.
			GlobalSingleton<Player>.current.needCheckNode = true;
			GlobalSingleton<Player>.current.lastBattleWin = win;
		}
    }
}
