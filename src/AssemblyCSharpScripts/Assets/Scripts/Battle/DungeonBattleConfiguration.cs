/*
 * Sets up a PvE dungeon battle from DungeonData. The enemy army is either reused from saved slots
 * or generated by weighted random picks, shooters first and then melee. The constructor also sums
 * enemy leadership to price auto battle and reads the event's cleared flag, which alone allows
 * auto battle. A Formation, built lazily from the army's size and shooter count, maps battlefield
 * slots to army indices; both GetEnemySlot and the enemy army log go through it. The class also
 * attaches a loot script to the scene and logs the start and end of the battle. Each result is
 * reported to the world map event, and auto battle wins roll loot items.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class DungeonBattleConfiguration : BattleConfiguration
	{
		public class Formation
		{
			/// <summary>
			/// Row is the total stack count, column the shooter count, value a row of formations;
			/// each row has total+1 entries, so shooter counts 0..total are valid.
			/// </summary>
			private static int[][] formationsIndex =
			{
				new[] { 0, },
				new[] { 1, 1, },
				new[] { 2, 2, 2, },
				new[] { 3, 3, 4, 4, },
				new[] { 5, 5, 5, 5, 5, },
				new[] { 6, 6, 7, 8, 9, 9, },
				new[] { 10, 10, 10, 10, 10, 10, 10, },
				new[] { 11, 11, 11, 11, 11, 11, 11, 11, },
			};

			/// <summary>
			/// Position in a row is the army index and the value is its battlefield slot, for
			/// example {0,3,4} puts army 0 in slot 0, army 1 in slot 3 and army 2 in slot 4.
			/// </summary>
			private static int[][] formations =
			{
				new int[] { },
				new[] { 0, },
				new[] { 1, 2, },
				new[] { 0, 3, 4, },
				new[] { 3, 4, 0, },
				new[] { 1, 4, 3, 2, },
				new[] { 0, 1, 2, 3, 4, },
				new[] { 1, 2, 0, 3, 4, },
				new[] { 0, 3, 4, 1, 2, },
				new[] { 1, 2, 3, 4, 0, },
				new[] { 0, 1, 2, 3, 4, 5, },
				new[] { 0, 1, 2, 3, 4, 5, 6, },
			};

			readonly int[] formation;

			public Formation(int totalCount, int shooterCount)
			{
				formation = formations[formationsIndex[totalCount][shooterCount]];
			}

			/// <summary>
			/// Returns the army index placed in a slot, or -1 when empty; with {0,3,4}, slot 3
			/// gives 1 and slot 1 gives -1.
			/// </summary>
			public int this[int slot]
			{
				get { return Array.IndexOf(formation, slot); }
			}
			
			public int slotCount
			{
				get { return formation.Length; }
			}
		}

		Formation _formation;

		ItemResourcesConfiguration loot;

		private bool cleared;

		private int autoBattleCost;

		protected Formation formation
		{
			get
			{
				if (_formation == null)
				{
					_formation = MakeFormation(_slotsEnemy);
				}
				return _formation;
			}
		}

		protected string _campaign;

		protected string _battle;

		protected List<BattleSlotConfiguration> _slotsEnemy;

		protected DungeonData _dungeonData;

		public DungeonBattleConfiguration(DungeonData data, DungeonEvent ev, List<BattleSlotConfiguration> savedEnemy)
		{
			// The event's arena wins when set; otherwise the scene name joins campaign and dungeon
			// ids after "battle.".
			scene = ev && !PPText.IsNullOrWhiteSpace(ev.arena) ? ev.arena : "battle." + data.campaignId + "." + data.dungeonId;
			_campaign = data.campaignId;
			_battle = data.dungeonId;
			_dungeonData = data;

			if (savedEnemy == null || savedEnemy.Count == 0)
			{
				// A freshly generated army is handed to the event through SaveEnemyArmy; a
				// non-empty saved list is used as is.
				CreateDungeonArmy(data, true, out _slotsEnemy);
				if (ev)
				{
					ev.SaveEnemyArmy(_slotsEnemy);
				}
			}
			else
			{
				_slotsEnemy = savedEnemy;
			}
			loot = data.loot;

			int fullLeadership = 0;
			for (int i = 0; i < _slotsEnemy.Count; i++)
			{
				if (_slotsEnemy[i].creature == null)
				{
					continue;
				}
				if (_slotsEnemy[i].count <= 0)
				{
					continue;
				}
				fullLeadership += _slotsEnemy[i].creature.leadership * _slotsEnemy[i].count;
			}
			// Leadership 1000 gives 300+50=350, halved to 175, and 175/40=4.375 rounds up to a
			// cost of 5.
			float cost = 300 + fullLeadership * 0.05f;
			cost = 0.5f * cost;
			autoBattleCost = (int)Math.Ceiling(cost / 40f);

			if (ev)
			{
				cleared = ev.config.Bool("cleared");
				nodeName = ev.node.name;
				eventName = ev.name;
			}
		}

		public override string category
		{
			get { return "PvE"; }
		}

		public override bool isAutoBattleAllowed
		{
			get { return cleared; }
		}

		public override bool isAiBattleAllowed
		{
			get { return true; }
		}

		/// <summary>
		/// An empty slot or an index out of range yields a blank slot and false; a listed slot with
		/// no creature or a zero count returns false but still fills the out value.
		/// </summary>
		public override bool GetEnemySlot(int slotIndex, out BattleSlotConfiguration slot)
		{
			int index = formation[slotIndex];
			if (index > -1 && index < _slotsEnemy.Count)
			{
				slot = _slotsEnemy[index];
				return slot.creature != null && slot.count > 0;
			}
			slot = new BattleSlotConfiguration();
			return false;
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			// Rewards are configured with both factors at 1.
			BattleConfiguration.ConfigureBattleResultBase(scene, 1f, 1f);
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

		public override void GetPossibleItemResources(List<string> target)
		{
			if (loot == null)
			{
				return;
			}
			// Capacity is raised once to fit every loot entry, so the adds never reallocate.
			if (target.Capacity < target.Count + loot.items.Count)
			{
				target.Capacity = target.Count + loot.items.Count;
			}
			for (int i = 0; i < loot.items.Count; i++)
			{
				target.Add(BravelandOnline.Core.Tables.ItemResources[loot.items[i].itemResourceIndex].Id);
			}
		}

		public override void AwakeBattleScene(BattleScene scene)
		{
			base.AwakeBattleScene(scene);

			if (loot != null)
			{
				ItemResourcesBattleScript itemScript = scene.gameObject.AddComponent<ItemResourcesBattleScript>();
				itemScript.lootConfig = loot;
			}
		}

		public override void GetAutoBattleReward(bool victory, out AutoBattleReward reward)
		{
			if (!string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty((eventName)))
			{
				// Auto battles report a fixed round count of 3.
				WorldMap.NotifyEvent(nodeName, eventName, new JObject(2)
				{
					{ "countRound", 3 },
					{ "win", victory }
				});
			}

			base.GetAutoBattleReward(victory, out reward);
			if (!victory)
			{
				return;
			}
			if (loot != null)
			{
				// Half of a random integer from minItems to maxItems inclusive; a roll of 5 gives
				// 2.5, so 2 items plus a 50% chance of a third.
				float amountItems = 0.5f * UnityEngine.Random.Range(loot.minItems, loot.maxItems + 1);
				int count = (int)amountItems;
				float fraction = Mathf.Clamp01(amountItems - count);
				if ((fraction > 0 && fraction == 1) || UnityEngine.Random.value < fraction)
				{
					count++;
				}
				if (count > 0)
				{
					if (reward.itemResources == null)
					{
						reward.itemResources = new List<ItemResource>(count);
					}
					else if (reward.itemResources.Capacity < reward.itemResources.Count + count)
					{
						reward.itemResources.Capacity = reward.itemResources.Count + count;
					}
					for (; count > 0; count--)
					{
						// A negative index ends generation early, so fewer items than rolled may
						// be added.
						int index = loot.GenerateLoot();
						if (index < 0)
						{
							break;
						}
						reward.itemResources.Add(new ItemResource(BravelandOnline.Core.Tables.ItemResources[index].Id, 1));
					}
				}
			}
		}

		public override bool GetAutoBattleConfiguration(out AutoBattleConfiguration config)
		{
			config.cost = autoBattleCost;
			config.chance = GetAutoWinChance();
			return true;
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
			Player.current.LogAction("battle.dungeon.start", log);
		}

		protected JValue GetEnemyArmyLog()
		{
			JArray arr = new JArray();
			// Walks battlefield slots in order, so the log lists the army in formation order and
			// skips empty slots.
			for (int formationId = 0; formationId < formation.slotCount; formationId++)
			{
				int i = formation[formationId];
				if (i < 0 || i >= _slotsEnemy.Count)
				{
					continue;
				}
				BattleSlotConfiguration slot = _slotsEnemy[i];
				if (slot.creature == null || slot.count <= 0)
				{
					continue;
				}
				arr.Add(new JObject(2)
				{
					{ "id", slot.creature.className },
					{ "count", slot.count }
				});
			}
			return arr;
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			JObject log = new JObject
			{
				{ "campaign", _campaign },
				{ "dungeon", _battle }
			};
			BattleConfiguration.FillBattleEndLog(scene, log);
			Player.current.LogAction("battle.dungeon.end", log);
			Player.current.needCheckNode = true;
			Player.current.lastBattleWin = win;
		}

		public override string FillAutoBattleLog(JObject log)
		{
			log["campaign"] = _campaign;
			log["dungeon"] = _battle;
			log["army"] = BattleConfiguration.GetPlayerArmyLog();
			log["enemyArmy"] = GetEnemyArmyLog();
			// Returns the action name the caller logs under.
			return "battle.dungeon.auto";
		}

		class Unit
		{
			public CreatureMetadata meta;
			public int weight;

			public Unit(DungeonCreatureData source)
			{
				meta = CreatureMetadata.Find(source.name);
				// Weights below 1 are raised to 1, so every creature has a chance of being picked.
				weight = Math.Max(1, source.weight);
			}
		}

		public void CreateDungeonArmy(DungeonData data, bool repeatUnit, out List<BattleSlotConfiguration> slots)
		{
			// The shooter count is not capped at the stack count here; MakeFormation caps shooters
			// at the total later.
			int stackCount = PickStackCount(data);	// общее количество отрядов в армии
			int shooterCount = PickShooterCount(data);	// общее количество отрядов в армии стрелков
			int meleeCount = stackCount - shooterCount;	// общее количество отрядов в армии рубак

			slots = new List<BattleSlotConfiguration>(7);

			List<Unit> shooter;
			List<Unit> melee;
			SelectCreatures(data, out shooter, out melee);

			AddSlots(data, shooter, shooterCount, slots, repeatUnit);
			AddSlots(data, melee, meleeCount, slots, repeatUnit);
		}

		void AddSlots(DungeonData data, List<Unit> pool, int count, List<BattleSlotConfiguration> slots, bool repeatUnit)
		{
			for (int i = 0; i < count; i++)
			{
				Unit selected = PickUnit(pool, repeatUnit);
				int leadership = PickLeadership(data);
				CreatureMetadata meta = selected.meta;
				slots.Add(new BattleSlotConfiguration
				{
					creature = meta,
					count = Mathf.Max(1, leadership / meta.leadership)
				});
			}
		}

		/// <summary>
		/// Weighted pick: weights 1 and 3 make a roll in 0..3, where 0 picks the first and 1 to 3
		/// the second. Without repeatUnit the pick is removed from the pool.
		/// </summary>
		static Unit PickUnit(List<Unit> pool, bool repeatUnit)
		{
			Unit selected = null;
			int n = pool.Count;
			int sum = 0;
			for (int i = 0; i < n; i++)
			{
				sum += pool[i].weight;
			}
			sum = UnityEngine.Random.Range(0, sum);
			for (int i = 0; i < n; i++)
			{
				Unit unit = pool[i];
				if (sum < unit.weight)
				{
					selected = unit;
					if (!repeatUnit)
					{
						pool.RemoveAt(i);
					}
					break;
				}
				sum -= unit.weight;
			}
			return selected;
		}

		static int PickStackCount(DungeonData data)
		{
			int min = Mathf.Max(data.minStacks, 0);
			int max = Mathf.Max(data.maxStacks, min);
			if (min != max)
			{
				// Range with int bounds excludes max, so max+1 makes it inclusive.
				min = UnityEngine.Random.Range(min, max + 1);
			}
			return min;
		}

		static int PickShooterCount(DungeonData data)
		{
			int min = Mathf.Max(data.minRangedStacks, 0);
			int max = Mathf.Max(data.maxRangedStacks, min);
			if (min != max)
			{
				min = UnityEngine.Random.Range(min, max + 1);
			}
			return min;
		}

		/// <summary>
		/// Adds leadershipBonus per player level and leadershipWin per recorded win to the rolled
		/// value, then floors the result at 1.
		/// </summary>
		static int PickLeadership(DungeonData data)
		{
			int min = data.minStackLeadership;
			int max = Mathf.Max(data.maxStackLeadership, min);
			if (min != max)
			{
				min = UnityEngine.Random.Range(min, max + 1);
			}
			if (data.leadershipBonus > 0)
			{
				min = min + data.leadershipBonus * Player.current.level;
			}
			if (data.leadershipWin > 0 && data.countWin > 0)
			{
				min = min + data.leadershipWin * data.countWin;
			}
			return Mathf.Max(1, min);
		}

		static void SelectCreatures(DungeonData data, out List<Unit> shooter, out List<Unit> melee)
		{
			List<DungeonCreatureData> creatures = data.creatures;
			if (creatures == null)
			{
				shooter = new List<Unit>(0);
				melee = new List<Unit>(0);
				return;
			}
			shooter = new List<Unit>(creatures.Count);
			melee = new List<Unit>(creatures.Count);
			foreach (DungeonCreatureData source in creatures)
			{
				Unit item = new Unit(source);
				if (item.meta.creature.isShooter)
				{
					shooter.Add(item);
				}
				else
				{
					melee.Add(item);
				}
			}
		}

		/// <summary>
		/// A list of 9 slots with 2 shooters becomes total 7 and shooters 2, keeping both indices
		/// inside formationsIndex.
		/// </summary>
		protected DungeonBattleConfiguration.Formation MakeFormation(List<BattleSlotConfiguration> slots)
		{
			int shooterCount = 0;
			int totalCount = slots.Count;
			for (int i = 0; i < slots.Count; i++)
			{
				if (slots[i].creature != null && slots[i].creature.creature.isShooter)
				{
					shooterCount++;
				}
			}
			totalCount = Mathf.Min(totalCount, 7);
			shooterCount = Mathf.Min(shooterCount, totalCount);
			return new Formation(totalCount, shooterCount);
		}
	}
}
