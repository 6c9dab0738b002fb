/*
 * Dungeon battle variant in which the player fights with a fixed slotsPlayer army instead of the
 * usual one. Unit counts are adjusted by morale, auto battle and the category are off, gold is
 * scaled by data.goldCoeff, and logs use their own action names. GenerateMorale has to run after
 * slotsPlayer is assigned and before GetPlayerSlot, which reads _unitsMorale for each filled slot.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

namespace BravelandOnline
{
	public class DungeonLimitedBattleConfiguration : DungeonBattleConfiguration
	{
		private DungeonLimitedData data;

		public BattleSlotConfiguration[] slotsPlayer;

		/// <summary>
		/// One morale value per entry of slotsPlayer, filled by GenerateMorale.
		/// </summary>
		private int[] _unitsMorale;

		public DungeonLimitedBattleConfiguration(DungeonData dataEnemy, DungeonLimitedData data, DungeonLimitedEvent ev, List<BattleSlotConfiguration> savedArmy)
			: base(dataEnemy, ev, savedArmy)
		{
			this.data = data;
		}

		public override string category
		{
			get { return null; }
		}

		public override bool isAutoBattleAllowed
		{
			get { return false; }
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			BattleConfiguration.ConfigureBattleResultBase(scene, data.goldCoeff, 1);
			if (BattleResult.win)
			{
				PlatformExtrasManager.current.LogWinDungeon(_campaign, _battle);
			}
			if (SingletonBehaviour<BattleScene>.current != null && !string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty((eventName)))
			{
				WorldMap.NotifyEvent(nodeName, eventName, new JObject(2)
				{
					{ "countRound", SingletonBehaviour<BattleScene>.current.currentRound },
					{ "win", BattleResult.win }
				});
			}
		}

		public override void BattleStart(BattleScene scene)
		{
			JObject log = new JObject(4)
			{
				{ "campaign", _campaign },
				{ "dungeon", _battle },
				{ "army", BattleConfiguration.GetPlayerArmyLog() },
				{ "enemyArmy", GetEnemyArmyLog() }
			};
			Player.current.LogAction("battle.dungeonLimited.start", log);
		}

		public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
		{
			if (slotsPlayer == null)
			{
				// Without a fixed army, the player's usual slots from the base class are used.
				return base.GetPlayerSlot(index, out slot);
			}
			if (index < 0 || index >= slotsPlayer.Length)
			{
				slot = new BattleSlotConfiguration();
				return false;
			}
			if (slotsPlayer[index].creature == null)
			{
				slot = new BattleSlotConfiguration();
				return false;
			}
			int morale = _unitsMorale[index];
			PlayerUnitData army = new PlayerUnitData(slotsPlayer[index].creature.name, slotsPlayer[index].count);
			// The battle count comes from the slot's count adjusted by that unit's morale.
			int count = army.GetAmount(morale);
			slot = new BattleSlotConfiguration
			{
				creature = slotsPlayer[index].creature,
				count = count
			};
			return true;
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			JObject log = new JObject
			{
				{ "campaign", _campaign },
				{ "dungeon", _battle }
			};
			BattleConfiguration.FillBattleEndLog(scene, log);
			Player.current.LogAction("battle.dungeonLimited.end", log);
			Player.current.needCheckNode = true;
			Player.current.lastBattleWin = win;
		}

		public void GenerateMorale()
		{
			if (_unitsMorale == null)
			{
				// The array is created once, sized to slotsPlayer at the first call, and later
				// calls refill it in place.
				_unitsMorale = new int[slotsPlayer.Length];
			}
			// The selector reads the creature at index i from the slot array passed as set.
			CreatureMetadata.CalculateMorale(Player.current.currentFaction.faction, slotsPlayer, (i, set) => ((BattleSlotConfiguration[])set)[i].creature, _unitsMorale);
		}
	}
}
