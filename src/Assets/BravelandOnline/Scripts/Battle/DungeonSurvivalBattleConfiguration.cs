/*
 * Configures a survival dungeon battle in which only part of the enemy army starts on the field
 * and the rest waits in a reserve list. The constructor splits the base class's enemy slots into a
 * reduced starting army and that reserve. AwakeBattleScene hands the same reserve list to
 * DungeonSurvivalBattleScript, which removes entries as it spawns reinforcements, so _addSlots
 * holds only unspawned stacks by the time ConfigureBattleResult reads it. Rewards scale with the
 * share of enemy stacks killed, and the GetPossible methods give gold estimates from dungeon data.
 */
using System;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using Math = System.Math;
using Random = UnityEngine.Random;
using BravelandOnline.Core;
using JsonObject = LitJson.JObject;
using RalteNex;

namespace BravelandOnline
{
	public class DungeonSurvivalBattleConfiguration : DungeonBattleConfiguration
	{
		/// <summary>
		/// Fired at the end of ConfigureBattleResult with the number of enemy stacks killed.
		/// </summary>
		public static Event<int> onReportBattleFinish = new Event<int>();

		private DungeonSurvivalData _dungeonSurvivalData;
		/// <summary>
		/// Reserve slots not placed at battle start, kept at full count; shared by reference with
		/// the battle script, which spawns from them and removes them.
		/// </summary>
		private List<BattleSlotConfiguration> _addSlots;

		/// <summary>
		/// Starting stacks plus reserve stacks; the denominator of the kill ratio in rewards.
		/// </summary>
		private int _totalCountStack;

		/// <summary>
		/// Splits the enemy slots into a starting army of at most startTotalCount stacks, at most
		/// startShooterCount of them shooters, avoiding repeated creatures where possible. Example:
		/// six slots with two shooters, startTotalCount 4 and startShooterCount 1: the first
		/// shooter and the first three non-shooters (if their creatures differ) start, the second
		/// shooter and fourth non-shooter go to the reserve, and totalCountStack is 6.
		/// </summary>
		public DungeonSurvivalBattleConfiguration(DungeonData dungeonData, DungeonEvent ev, DungeonSurvivalData data,
			out int totalCountStack, List<BattleSlotConfiguration> savedArmy = null)
			: base(dungeonData, ev, savedArmy)
		{
			_dungeonSurvivalData = data;

			var newSlots = new List<BattleSlotConfiguration>();
			_addSlots = new List<BattleSlotConfiguration>();

			int countShooter = 0;
			int totalSlots = _slotsEnemy.Count;
			for(int i = 0; i < _slotsEnemy.Count; ++i) {
				if (_slotsEnemy[i].creature.creature.isShooter)
					countShooter += 1;
			}

			// Both quotas are capped by what the army actually has.
			totalSlots = Math.Min (totalSlots, _dungeonSurvivalData.startTotalCount);
			countShooter = Math.Min (countShooter, _dungeonSurvivalData.startShooterCount);

			// First pass: a shooter with quota left and an unused creature starts, scaled down by
			// ChangeSlot; every other shooter goes to the reserve.
			for(int i = 0; i < _slotsEnemy.Count; ++i) {
				if (_slotsEnemy [i].creature.creature.isShooter) {
					if (countShooter > 0 && Check(newSlots, _slotsEnemy [i])) {
						newSlots.Add (ChangeSlot (_slotsEnemy [i]));
						countShooter -= 1;
						totalSlots -= 1;
					} else {
						_addSlots.Add (_slotsEnemy [i]);
					}
				}
			}
			// If duplicates left the shooter quota unfilled, shooters are taken from the front of
			// the reserve, which at this point holds only shooters, accepting a repeated creature.
			while (countShooter > 0) {
				newSlots.Add (ChangeSlot (_addSlots [0]));
				_addSlots.RemoveAt (0);

				countShooter -= 1;
				totalSlots -= 1;
			}


			// Marks where the reserved shooters end, so the fill loop below can prefer
			// non-shooters.
			int countAddRemove = _addSlots.Count;
			for (int i = 0; i < _slotsEnemy.Count; ++i) {
				if (!_slotsEnemy [i].creature.creature.isShooter) {
					if (totalSlots > 0 && Check(newSlots, _slotsEnemy [i])) {
						newSlots.Add (ChangeSlot (_slotsEnemy [i]));

						totalSlots -= 1;
					} else {
						_addSlots.Add (_slotsEnemy [i]);
					}
				}
			}

			// Fills any remaining total quota from the reserve, taking the first reserved
			// non-shooter at index countAddRemove; once the reserve is no longer than that index,
			// its last entry is taken instead.
			for (; totalSlots > 0; --totalSlots) {
				int index = Math.Min (countAddRemove, _addSlots.Count - 1);
				newSlots.Add (ChangeSlot (_addSlots [index]));
				_addSlots.RemoveAt (index);
			}

			_slotsEnemy = newSlots;

			// Each original enemy slot lands exactly once on the field or in the reserve, so this
			// equals the original slot count.
			totalCountStack = _addSlots.Count + _slotsEnemy.Count;
			_totalCountStack = totalCountStack;
		}

		/// <summary>
		/// Survival battles must be played manually.
		/// </summary>
		public override bool isAutoBattleAllowed
		{
			get { return false; }
		}

		/// <summary>
		/// Gold, gold loss, items and XP are set only when at least one enemy stack died; the world
		/// map report and onReportBattleFinish follow in either case.
		/// </summary>
		public override void ConfigureBattleResult(BattleScene scene)
		{
			BattleResult.isConfigured = true;

			DungeonSurvivalBattleScript script = scene.GetComponent<DungeonSurvivalBattleScript>();
			if (script.dead.Count > 0) {
				// The gold multiplier moves from minFactorGoldKill to maxFactorGoldKill as the
				// share of killed stacks grows.
				float factor = Mathf.Lerp(_dungeonSurvivalData.minFactorGoldKill, _dungeonSurvivalData.maxFactorGoldKill, 
					(float)script.dead.Count / (float)_totalCountStack);

				float leadershipPos = CalcFullLeadership (script.dead);
				// Enemy strength counts the army in battle plus the still unspawned reserve, then
				// is scaled by starting stacks over total stacks.
				float leadershipEnemy = CalcFullLeadership (scene.cpuPlayer.totalArmy) + GetLeadership(_addSlots);
				leadershipEnemy *= (float)_slotsEnemy.Count / (float)_totalCountStack;

				float leadershipPlayer = CalcFullLeadership (scene.userPlayer.totalArmy);
				float leadershipPlayerDead = CalcDeadLeadership (scene.userPlayer.totalArmy);

				// Base reward is 300 plus 5% of the killed leadership; 2000 killed leadership
				// gives 400.
				float goldPlus = 300f + leadershipPos * 0.05f;
				float percentLeadershipPlayer = leadershipEnemy / leadershipPlayer;
				// An enemy weak compared to the player shrinks the reward linearly: a ratio of
				// 0.175 halves it, so 400 becomes 200.
				if (percentLeadershipPlayer < 0.35f) {
					goldPlus *= percentLeadershipPlayer / 0.35f;
				}

				// The loss is half the base reward times the dead share of the player's
				// leadership, taken before the kill factor and blessing apply.
				float goldMinus = goldPlus * 0.5f * leadershipPlayerDead / leadershipPlayer;

				goldPlus *= factor;
				goldPlus *= _dungeonSurvivalData.commonFactorGold;
				goldPlus = Player.current.blessing.UpdateGold (goldPlus);

				BattleResult.goldPlus = Mathf.FloorToInt(goldPlus);
				// The loss never exceeds the reward.
				BattleResult.goldMinus = Mathf.Min(BattleResult.goldPlus, Mathf.FloorToInt(goldMinus));
				BattleResult.itemResources = scene.GetRewardItemResources();
				// XP is 10% of the killed leadership before the blessing adjustment.
				BattleResult.xp = Mathf.FloorToInt(leadershipPos * 0.1f);
				BattleResult.xp = Mathf.RoundToInt (Player.current.blessing.UpdateXp (BattleResult.xp));
			}

			if (SingletonBehaviour<BattleScene>.current != null && !String.IsNullOrEmpty(nodeName) 
				&& !String.IsNullOrEmpty(eventName) && script != null) 
			{
				string node = this.nodeName;
				string evName = this.eventName;

				JsonObject record = new JsonObject(2);
				record.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
				// The map counts the battle as won once at least 8 enemy stacks were killed.
				record.Add("win", script.dead.Count >= 8);

				WorldMap.NotifyEvent(node, evName, record);
			}

			onReportBattleFinish.Fire (script.dead.Count);
		}

		public override void AwakeBattleScene(BattleScene scene)
		{
			base.AwakeBattleScene(scene);

			DungeonSurvivalBattleScript script = scene.gameObject.AddComponent<DungeonSurvivalBattleScript>();
			// The script receives the same list object, so its removals shrink _addSlots here.
			script.addSlot = _addSlots;
			script.data = _dungeonSurvivalData;
			script.startCountAddStack = _addSlots.Count;
			script.countStartEnemy = _slotsEnemy.Count;

			// Periodic position shuffling is added only when the dungeon data enables it.
			if (_dungeonSurvivalData.shuffleOn) {
				DungeonSurvivalShuffleBattleScript shuffleScript = scene.gameObject.AddComponent<DungeonSurvivalShuffleBattleScript> ();
				shuffleScript.shufflePeriod = _dungeonSurvivalData.shufflePeriod;
			}
		}

		public override void BattleStart(BattleScene scene)
		{
			JsonObject log = new JsonObject(4);
			log.Add("campaign", _campaign);
			log.Add("dungeonSurvival", _battle);
			log.Add("army", BattleConfiguration.GetPlayerArmyLog());
			log.Add("enemyArmy", GetEnemyArmyLog());

			Player.current.LogAction("battle.dungeonSurvival.start", log);
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			JsonObject log = new JsonObject();
			log.Add("campaign", _campaign);
			log.Add("dungeonSurvival", _battle);
			BattleConfiguration.FillBattleEndLog(scene, log);

			Player.current.LogAction("battle.dungeonSurvival.end", log);
			Player.current.needCheckNode = true;
			Player.current.lastBattleWin = win;
		}

		public override string FillAutoBattleLog(JsonObject log)
		{
			log["campaign"] = _campaign;
			log["dungeonSurvival"] = _battle;
			log["army"] = BattleConfiguration.GetPlayerArmyLog();
			log["enemyArmy"] = GetEnemyArmyLog();

			return "battle.dungeonSurvival.auto";
		}

		/// <summary>
		/// Estimates gold for a single kill: per-stack leadership is the level bonus plus the mean
		/// of min and max stack leadership, at least 1, scaled by minFactorLeadership. Example:
		/// level 10, bonus 5, stacks 100 to 200 and factor 0.5 give 100 leadership and 305 gold
		/// before minFactorGoldKill and commonFactorGold.
		/// </summary>
		public int GetPossibleMinGold()
		{
			float gold = 0;
			float leadership = Mathf.Max (1, Player.current.level * _dungeonData.leadershipBonus + 
				(_dungeonData.maxStackLeadership + _dungeonData.minStackLeadership) / 2f);
			leadership *= _dungeonSurvivalData.minFactorLeadership;
			float goldPlus = 300f + leadership * 0.05f;
			gold = goldPlus * _dungeonSurvivalData.minFactorGoldKill * _dungeonSurvivalData.commonFactorGold;
			return Mathf.RoundToInt (gold);
		}

		/// <summary>
		/// Estimates gold for killing everything: each starting stack adds the per-stack leadership
		/// times minFactorGoldKill, and the i-th reserve stack adds it times a factor interpolated
		/// from minFactorLeadership to maxFactorLeadership at (i+1)/n, so the last reserve stack
		/// uses the maximum.
		/// </summary>
		public int GetPossibleMaxGold()
		{
			float gold = 0;
			float leadership = 0;

			float factorStackLeadership = Mathf.Max (1, Player.current.level * _dungeonData.leadershipBonus + 
				(_dungeonData.maxStackLeadership + _dungeonData.minStackLeadership) / 2f);

			for (int i = 0; i < _slotsEnemy.Count; ++i) {
				leadership += factorStackLeadership * _dungeonSurvivalData.minFactorGoldKill;
			}

			for (int i = 0; i < _addSlots.Count; ++i) {
				float factor = Mathf.Lerp(_dungeonSurvivalData.minFactorLeadership, _dungeonSurvivalData.maxFactorLeadership, 
					(float)(i + 1) / (float)_addSlots.Count);
				leadership += factorStackLeadership * factor;
			}

			float goldPlus = 300f + leadership * 0.05f;
			gold = goldPlus * _dungeonSurvivalData.maxFactorGoldKill * _dungeonSurvivalData.commonFactorGold;
			return Mathf.RoundToInt (gold);
		}

		/// <summary>
		/// Per-stack leadership times the starting stack count, turned into gold without the
		/// survival factors.
		/// </summary>
		public int GetPossibleDungeonGold()
		{
			float leadership = Mathf.Max (1, Player.current.level * _dungeonData.leadershipBonus + 
				(_dungeonData.maxStackLeadership + _dungeonData.minStackLeadership) / 2f);
			leadership *= _slotsEnemy.Count;
			float gold = 300f + leadership * 0.05f;
			return Mathf.RoundToInt (gold);
		}

		/// <summary>
		/// True when no slot in the list uses the same creature reference; keeps the starting army
		/// free of repeated creatures.
		/// </summary>
		private bool Check(List<BattleSlotConfiguration> slots, BattleSlotConfiguration slot)
		{
			for (int i = 0; i < slots.Count; ++i) {
				if (slots [i].creature == slot.creature) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies a slot with its count cut by minFactorLeadership and truncated, but never below
		/// 1; count 10 at 0.55 gives 5.
		/// </summary>
		private BattleSlotConfiguration ChangeSlot(BattleSlotConfiguration slot)
		{
			int count = Mathf.Max (1, (int)(slot.count * _dungeonSurvivalData.minFactorLeadership));
			BattleSlotConfiguration newSlot = new BattleSlotConfiguration () {
				creature = slot.creature,
				count = count
			};
			return newSlot;
		}

		/// <summary>
		/// Sums count times creature leadership; an empty list gives 0.
		/// </summary>
		public static float GetLeadership(List<BattleSlotConfiguration> slots)
		{
			float leadership = 0f;
			for (int i = 0; i < slots.Count; i++)
			{
				leadership += slots[i].count * slots[i].creature.leadership;
			}
			return leadership;
		}
	}
}
