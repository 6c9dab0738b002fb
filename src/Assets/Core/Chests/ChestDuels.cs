/*
 * Tracks the duel chest: a count of ready chests (up to MaxChests) refilled by a timer, a medal
 * total that gates opening one, and a separate cooldown before the next duel. Step advances both
 * timers, and WriteJson/ReadJson persist them. Opening goes through either ConsumeOld, which rolls
 * gold, diamonds, a resource, creatures and XP locally and applies them, or Consume, which
 * reserves a chest exchange operation on the server and saves. In both paths the chest count and
 * medals are reduced only when opening is allowed, and Consume reduces them only after the remote
 * step reports success.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalteNex;
using BravelandOnline.Core;
using UnityEngine;
using LitJson;

#endregion

namespace BravelandOnline.Core
{
	public class ChestDuels : Chest
	{
		/// <summary>
		/// Fired when the number of ready chests changes, from Step or from either consume path.
		/// </summary>
		public RalteNex.Event onAvailableChest = new RalteNex.Event();
		/// <summary>
		/// Fired when medals or the chest count change, so views showing medal progress can
		/// refresh.
		/// </summary>
		public RalteNex.Event onChangeStateChest = new RalteNex.Event();

		public const int MaxChests = 2;
		public const float Cooldown = 72000;
		public const int MedalsToUnlock = 10;
		public const float DuelCooldown = 300;

		private const int GoldMin = 300;
		private const int GoldMax = 500;
		private const int DiamondsMin = 3;
		private const int DiamondsMax = 4;

		private const int CreatureSlots = 2;

		private const int CommonWeight = 900;
		private const int RareWeight = 250;
		private const int EliteWeight = 70;
		private const int LegendWeight = 7;
		private const bool ForcedRareGeneration = true;
		private const bool CreaturesCanDuplicate = false;

		private const int CommonResourceWeight = 100;
		private const int CommonResourceMinAmount = 2;
		private const int CommonResourceMaxAmount = 4;
		private const int RareResourceWeight = 50;
		private const int RareResourceMinAmount = 1;
		private const int RareResourceMaxAmount = 3;
		private const int Rare2ResourceWeight = 20;
		private const int Rare2ResourceMinAmount = 1;
		private const int Rare2ResourceMaxAmount = 2;
		private const int EliteResourceWeight = 10;
		private const int EliteResourceMinAmount = 1;
		private const int EliteResourceMaxAmount = 2;

		/// <summary>
		/// Seconds accumulated toward the next chest; held at 0 while count equals MaxChests, so a
		/// new cycle starts fresh after a chest is opened.
		/// </summary>
		private float _timeSinceChest = 0.0f;
		/// <summary>
		/// Remaining seconds before the next duel; 0 whenever isDuelAvailable is true.
		/// </summary>
		private float _timeBeforeDuel = 0.0f;

		public override string id { get { return "duels"; } }

		public int medalsTotal { get; private set; }
		public int medalsForBattle { get; private set; }
		public int count { get; protected set; }
	
		public int secondsToChest
		{
			get
			{
				// Cooldown comes from the player's cached vars, not from the Cooldown constant,
				// and the result is floored at 0.
				return Mathf.Max(0, Mathf.RoundToInt(Player.current.cache.vars.chestDuelCooldown - _timeSinceChest));
			}
		}

		public bool isDuelAvailable { get; private set; }

		public int secondsToDuel
		{
			get
			{
				return Mathf.Max(0, Mathf.RoundToInt(_timeBeforeDuel));
			}
		}

		public int diamondsToDuel
		{
			get
			{
				// Remaining seconds are rounded up to whole minutes before pricing: 61 s gives 2
				// minutes, 60 s gives 1.
				return isDuelAvailable ? 0 : Tables.GetTimerUnlockCostDuel((secondsToDuel + 59) / 60);
			}
		}

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestDuels.Duels");
		}

		/// <summary>
		/// medalsForBattle is always updated, but the total grows only while it is below the unlock
		/// threshold. With threshold 10, count 1, total 8 and a report of 5, the sum 13 is clamped
		/// to 10.
		/// </summary>
		public void ReportMedals(int medalsNum)
		{
			this.medalsForBattle = medalsNum;

			if (medalsTotal < Player.current.cache.vars.medalsToUnlock)
			{
				medalsTotal += medalsNum;
				ClampMedalsTotal();
				onChangeStateChest.Fire();
			}
		}

		private void ClampMedalsTotal()
		{
			// The cap scales with ready chests, so with count 0 the total drops to 0.
			medalsTotal = Math.Min(medalsTotal, Player.current.cache.vars.medalsToUnlock * count);
		}


		/// <summary>
		/// Picks results from the league row, then one resource, then CreatureSlots creatures,
		/// optionally XP, and calls Apply on each before returning, so calling this grants the
		/// rewards.
		/// </summary>
		public List<ChestResult> GenerateChestResult(int playerLeague)
		{
			List<ChestResult> results = new List<ChestResult>(1 + 1 + CreatureSlots);
			playerLeague = Mathf.Clamp(playerLeague, 0, Tables.Leagues.Length - 1);

			results.Add(new ChestResultGold(Player.current.GetRandomValue(4, Tables.Leagues[playerLeague].GoldMin, Tables.Leagues[playerLeague].GoldMax + 1)));
			results.Add(new ChestResultDiamonds(Player.current.GetRandomValue(4, Tables.Leagues[playerLeague].DiamondsMin, Tables.Leagues[playerLeague].DiamondsMax + 1), "ChestDuel"));

			// The list is sorted by rareness ascending; the binary searches below rely on that
			// order. Only unlocked creatures the player's level and factions allow, up to Elite,
			// are eligible.
			List<CreatureMetadata> creatures = CreatureMetadata.FindFilterSortUnlocked(
				c => c.minLevel <= Player.current.level && Player.current.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Elite,
				(a, b) => (int)a.rareness - (int)b.rareness);
			

			// Weighted pick over 180 total. For example, a roll of 160 gives 160-100=60, which is
			// not below 50, then 60-50=10, which is below 20, so the third resource table is used.
			int resource = Player.current.GetRandomValue(4, 0, CommonResourceWeight + RareResourceWeight + Rare2ResourceWeight + EliteResourceWeight);
			if (resource < CommonResourceWeight)
			{
				results.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[0][Player.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[0].Length)], 
														Player.current.GetRandomValue(4, CommonResourceMinAmount, CommonResourceMaxAmount)));
			}
			else
			{
				if ((resource -= CommonResourceWeight) < RareResourceWeight)
				{
					results.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[1][Player.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[1].Length)],
															Player.current.GetRandomValue(4, RareResourceMinAmount, RareResourceMaxAmount)));
				}
				else
				{
					if ((resource -= RareResourceWeight) < Rare2ResourceWeight)
					{
						results.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[2][Player.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[2].Length)], Player.current.GetRandomValue(4, Rare2ResourceMinAmount, Rare2ResourceMaxAmount)));
					}
					else
					{
						results.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[3][Player.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[3].Length)], Player.current.GetRandomValue(4, EliteResourceMinAmount, EliteResourceMaxAmount)));
					}
				}
			}


			// Starts from ForcedRareGeneration, and a creature above rareness 0 also sets it; the
			// rare-only pass below runs only while it is false.
			bool hasRare = ForcedRareGeneration;
			for (int i = 0; i < CreatureSlots; i++)
			{
				// Weighted pick over 1227 total. For example, a roll of 1000 gives 1000-900=100,
				// which is below 250, so the rareness is 1.
				int rarenessGroup = Player.current.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
				int rareness;
				if (rarenessGroup < CommonWeight)
				{
					rareness = 0;
				}
				else if ((rarenessGroup -= CommonWeight) < RareWeight)
				{
					rareness = 1;
				}
				else if ((rarenessGroup -= RareWeight) < EliteWeight)
				{
					rareness = 2;
				}
				else
				{
					rareness = 3;
				}

				// Walks down from the rolled rareness until a group with at least one creature is
				// found; if even group 0 is empty, this slot adds nothing.
				while (rareness >= 0)
				{
					// A negative result is read as the complement of an insertion point, as with
					// List.BinarySearch, meaning no creature has this rareness.
					int start = creatures.BinarySearchFirst(rareness, (c, v) => (int)c.rareness - v);
					if (start < 0)
					{
						rareness--;
						continue;
					}
					// The first index of the next rareness bounds the group; if that rareness is
					// absent, its insertion point marks the end of the current group.
					int end = creatures.BinarySearchFirst(rareness + 1, (c, v) => (int)c.rareness - v);
					if (end < 0)
					{
						end = ~end;
					}
					if (end <= start)
					{
						rareness--;
						continue;
					}

					if (rareness > 0)
					{
						hasRare = true;
					}

					int index = Player.current.GetRandomValue(4, start, end);
					CreatureMetadata creature = creatures[index];
					if (!CreaturesCanDuplicate)
					{
						// Removing the pick keeps the second slot from giving the same creature;
						// later indices shift, but each slot searches again.
						creatures.RemoveAt(index);
					}
					results.Add(new ChestResultUnit(creature, 1));

					break;
				}
			}

			if (!hasRare)
			{
				int rarenessGroup = Player.current.GetRandomValue(4, 0, RareWeight + EliteWeight + LegendWeight);
				int rareness;
				if (rarenessGroup < RareWeight)
				{
					rareness = 1;
				}
				else if ((rarenessGroup -= RareWeight) < EliteWeight)
				{
					rareness = 2;
				}
				else
				{
					rareness = 3;
				}

				// Same downward search as above, but it stops at rareness 1, so this pass can only
				// add or place a non-common creature.
				while (rareness >= 1)
				{
					int start = creatures.BinarySearchFirst(rareness, (c, v) => (int)c.rareness - v);
					if (start < 0)
					{
						rareness--;
						continue;
					}
					int end = creatures.BinarySearchFirst(rareness + 1, (c, v) => (int)c.rareness - v);
					if (end < 0)
					{
						end = ~end;
					}
					if (end <= start)
					{
						rareness--;
						continue;
					}

					int index = Player.current.GetRandomValue(4, start, end);
					CreatureMetadata creature = creatures[index];
					creatures.RemoveAt(index);
					if (results.Count < 2)
                    {
						results.Add(new ChestResultUnit(creature, 1));
					}
					else
                    {
						results[UnityEngine.Random.Range(0, results.Count)] = new ChestResultUnit(creature, 1);
                    }

					break;
				}
			}

			if (Player.current.level >= 5f)
            {
				Chest.AddXPResult(results, 0.5f);
			}

			for (int i = 0; i < results.Count; i++)
			{
				results[i].Apply();
			}
			return results;
		}
		
		public List<ChestResult> ConsumeOld(int playerLeague)
		{
			// Returns null without changing state when no chest is ready or medals are short.
			if (count == 0 || medalsTotal < Player.current.cache.vars.medalsToUnlock)
				return null;

			// While full, the timer was held at 0; resetting here starts the refill from this
			// moment.
			if (count == MaxChests)
				_timeSinceChest = 0;
			count--;

			// One threshold's worth of medals is spent per chest; any surplus banked for a second
			// chest carries over.
			medalsTotal = Mathf.Max(0, medalsTotal - Player.current.cache.vars.medalsToUnlock);
			medalsForBattle = 0;
			onAvailableChest.Fire();
			onChangeStateChest.Fire();

			return ConsumeUnconditionallyOld(playerLeague, null);
		}

		public List<ChestResult> ConsumeUnconditionallyOld(int playerLeague, JObject extraLog)
		{
			var result = GenerateChestResult(playerLeague);
			// Log carries the chest id plus any extra fields, then the generated results.
			JObject log = new JObject(2);
			log.Add("id", "duels");
			log = JsonExtensions.AppendExtra(log, extraLog);
			Chest.FillLog(log, result);
			Player.current.LogAction("chest", log);
			
			return result;
		}

		/// <summary>
		/// Coroutine that sets flag to false first and sets it to true only after the server
		/// accepted the reservation, the operation was added and the save completed. On failure it
		/// alerts, closes the loader and leaves flag false.
		/// </summary>
		public IEnumerator GenerateRemoteChestResult(ValueRef<bool> flag)
		{
			if (flag != null)
			{
				flag.Value = false;
			}

			LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);

			GameCost cost = new GameCost(GameCurrency.Gold, 0);
			// The chest is reserved as a zero-gold Duel exchange operation; its contents are not
			// generated locally here.
			ChestOperation operation = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Duel, cost, 6, -1, null);

			using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;

				if (r.status != RemoteRequestStatus.Success)
				{
					if (r.error.CheckOffline())
						AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
					else
						AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));

					loader.Close();
					yield break;
				}

				JObject receivedOperationJson = ((JValue)r.result).Object("exchangeOperation");
				// If the server returns its own operation, that copy replaces the locally built
				// one before it is stored.
				if (receivedOperationJson != null)
					operation = new ChestOperation(receivedOperationJson);
			}
			
			Player.current.AddExchangeOperation(operation);

			// Waits for the save so the caller only sees success once the operation is persisted.
			var save = SaveManager.current.Save(Player.current, false);
			while (!save.IsCompleted)
				yield return null;

			if (flag != null)
				flag.Value = true;
			loader.Close();
		}

		/// <summary>
		/// flag must be non-null, because its Value is read after the remote step to decide whether
		/// to spend the chest.
		/// </summary>
		public IEnumerator Consume(int playerLeague, ValueRef<bool> flag)
		{
			if (count == 0 || medalsTotal < Player.current.cache.vars.medalsToUnlock)
				yield break;

			yield return Player.current.hostBehaviour.StartCoroutine(ConsumeUnconditionally(playerLeague, null, flag));

			if (!flag.Value)
				yield break;


			if (count == MaxChests)
				_timeSinceChest = 0;
			count--;

			medalsTotal = Mathf.Max(0, medalsTotal - Player.current.cache.vars.medalsToUnlock);
			medalsForBattle = 0;
			onAvailableChest.Fire();
			onChangeStateChest.Fire();
		}

		public IEnumerator ConsumeUnconditionally(int playerLeague, JObject extraLog, ValueRef<bool> flag)
		{
			// Runs as a nested coroutine on the player's host behaviour, so Consume waits for it
			// to finish.
			yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(flag));
		}

		/// <summary>
		/// A free duel costs nothing. Otherwise the current diamondsToDuel price is spent, and on a
		/// failed spend it returns false with no state change.
		/// </summary>
		public bool PrepareDuel()
		{
			bool free = this.isDuelAvailable;
			int diamonds = 0;
			if (!free)
			{
				if (!Player.current.SpendDiamonds(diamonds = this.diamondsToDuel, "BoostDuel", string.Empty))
					return false;
			}

			if (!free)
			{
				JObject log = new JObject(2);
				// Logged before the timer is cleared, so it records the cooldown that was skipped
				// and the diamonds as a negative amount.
				log.Add("cooldown", secondsToDuel);
				log.Add("diamonds", -diamonds);
				Player.current.LogAction("battle.duel.cooldown", log);
			}

			_timeBeforeDuel = 0;
			isDuelAvailable = true;

			return true;
		}

		public bool ConsumeDuel(float? cooldown = null)
		{
			if (!isDuelAvailable)
				return false;
			
			// A null cooldown uses DuelCooldown; a zero or negative value keeps the duel available
			// immediately.
			this._timeBeforeDuel = Mathf.Max(0, cooldown != null ? cooldown.Value : DuelCooldown);
			isDuelAvailable = _timeBeforeDuel <= 0.0f;
			
			return true;
		}
		
		/// <summary>
		/// Shifts the running timer by the difference between two cooldown lengths, each defaulting
		/// to DuelCooldown. With from=300, to=200 and a timer of 250, it drops to 150; if to is
		/// larger, the timer grows.
		/// </summary>
		public void RestoreCooldownDuel(float? from = null, float? to = null)
		{
			if (isDuelAvailable)
				return;

			from = from != null ? from.Value : DuelCooldown;
			to = to != null ? to.Value : DuelCooldown;

			float diff = from.Value - to.Value;
			this._timeBeforeDuel -= diff;
			if (_timeBeforeDuel <= 0f)
			{
				_timeBeforeDuel = 0f;
				isDuelAvailable = true;
			}
			else
			{
				isDuelAvailable = false;
			}
		}

		public override void Step(float dt)
		{
			bool hasChanged = false;
			if (count < MaxChests)
			{
				_timeSinceChest += dt;

				// A loop, so one large dt can grant several chests. With cooldown 100, count 0 and
				// 250 s accumulated, it adds two chests and then drops the remaining 50 s at the
				// cap.
				while (_timeSinceChest >= Player.current.cache.vars.chestDuelCooldown)
				{
					_timeSinceChest -= Player.current.cache.vars.chestDuelCooldown;
					count++;
					hasChanged = true;

					if (count >= MaxChests)
					{
						_timeSinceChest = 0;
						break;
					}
				}
			}

			if (!isDuelAvailable)
			{
				_timeBeforeDuel -= dt;
				
				if (_timeBeforeDuel <= 0f)
				{
					_timeBeforeDuel = 0;
					isDuelAvailable = true;
				}
			}

			if (hasChanged)
				onAvailableChest.Fire();
		}

		public override void WriteJson(JObject data)
		{
			data["medals"] = medalsTotal;

			data["count"] = count;

			// The refill time is stored only while not full; ReadJson sets it to 0 when count is
			// at MaxChests.
			if (count < MaxChests)
			{
				data["time"] = _timeSinceChest;
			}

			data["duelAvailable"] = isDuelAvailable;
			if (!isDuelAvailable)
			{
				data["duelTimer"] = _timeBeforeDuel;
			}
		}

		public override void ReadJson(JObject data)
		{
			// No saved data means a fresh state: one ready chest, no medals and an available duel.
			if (data == null)
			{
				medalsTotal = 0;
				medalsForBattle = 0;
				count = 1;
				_timeSinceChest = 0.0f;
				isDuelAvailable = true;
				_timeBeforeDuel = 0.0f;
				return;
			}

			medalsTotal = data.Int("medals");

			if (data.ContainsKey("available0"))
			{
				//Обратная совместимость
				count =
					(data.Bool("available0") ? 1 : 0) + (data.Bool("available1") ? 1 : 0);
				// In the older two-slot format, both slots ready means full, so the timer is 0.
				// With only slot 0 ready, slot 1's timer is the one still running.
				if (data.Bool("available0"))
				{
					_timeSinceChest = data.Bool("available1") ? 0 : Mathf.Max(0, data.Float("time1"));
				}
				else
				{
					_timeSinceChest = Mathf.Max(0, data.Float("time0"));
				}
			}
			else
			{
				count = Mathf.Clamp(data.Int("count"), 0, MaxChests);
				_timeSinceChest = count == MaxChests ? 0 : data.Float("time");
			}

			// Must run after count is restored, because the cap depends on it.
			ClampMedalsTotal();

			isDuelAvailable = data.Bool("duelAvailable");
			// The saved timer is read only when the duel was unavailable and is floored at 0.
			_timeBeforeDuel = !isDuelAvailable ? Math.Max(0, data.Float("duelTimer")) : 0;
		}

		public void ResetTimeDuel()
		{
			_timeBeforeDuel = 0;
			isDuelAvailable = true;
		}

        /// <summary>
        /// True while medals are below the unlock threshold, which is the same condition under
        /// which ReportMedals still adds medals.
        /// </summary>
        public bool isAvailableMedals()
		{
			if (medalsTotal >= Player.current.cache.vars.medalsToUnlock)
			{
				return false;
			}
			return true;
		}
	}

}
