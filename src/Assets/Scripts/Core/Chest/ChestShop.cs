/*
 * Shared base for the shop's creature chests. Subclasses supply the cooldown, the server chest
 * type, the price and the Generate step. Consume pays locally, locks the chest, raises the opened
 * count and calls Open, which generates, applies and logs the result. Step unlocks the chest once
 * the cooldown passes. ConsumeRemote instead reserves an exchange operation on the server, adds it
 * to the player and waits for a save. AddCreatures is the weighted creature draw the subclasses'
 * Generate uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// A creature chest of the shop: bought for a cost that grows with each one opened, then locked for a cooldown.
	public abstract class ChestShop : Chest
	{
		/// <summary>
		/// Draw weights out of a total of 1233. For example, a roll of 1100 falls past the 1000
		/// common values and inside the next 200, so it is rare.
		/// </summary>
		const int CommonWeight = 1000;
		const int RareWeight = 200;
		const int EliteWeight = 30;
		const int LegendWeight = 3;

		float _timeSinceChest;
		/// <summary>
		/// Opened chests so far. Subclasses use it to raise the price.
		/// </summary>
		protected int _chestsOpened;

		protected abstract float cooldown { get; }
		protected abstract ChestType type { get; }

		public bool isAvailable { get; protected set; }
		public List<ChestResult> result { get; protected set; }
		public int secondsToChest { get { return Mathf.Max(0, Mathf.RoundToInt(cooldown - _timeSinceChest)); } }

		public abstract GameCost cost { get; }

		public bool CheckCost()
		{
			return Player.current.Check(cost);
		}

		public override void Step(float dt)
		{
			if (isAvailable)
				return;
			_timeSinceChest += dt;
			// Unlike the free chest, leftover time past the cooldown is discarded and only one
			// unlock happens.
			if (_timeSinceChest >= cooldown)
			{
				_timeSinceChest = 0;
				isAvailable = true;
			}
		}

		public override void WriteJson(JObject data)
		{
			data["available"] = isAvailable;
			data["opened"] = _chestsOpened;
			// The timer is stored only while the chest is locked, matching ReadJson, which reads
			// it only in that case.
			if (!isAvailable)
				data["time"] = _timeSinceChest;
		}

		public override void ReadJson(JObject data)
		{
			// With no data the chest is available. This also keeps the data.Float read below from
			// running on null data.
			isAvailable = data == null || data.Bool("available");
			_chestsOpened = data == null ? 0 : Mathf.Max(0, data.Int("opened"));
			_timeSinceChest = isAvailable ? 0 : Math.Max(0, data.Float("time"));
		}

		protected abstract List<ChestResult> Generate(int creatureSlots);

		// Pays the chest, opens it and locks it for the cooldown.
		public IEnumerator Consume()
		{
			result = null;
			// The price is read before _chestsOpened rises, so the logged cost is the amount
			// actually spent.
			var cost = this.cost;
			// If the chest is locked or payment fails, result stays null and nothing changes.
			if (!isAvailable || !Player.current.Spend(cost, "Chest", "Chest" + type))
				yield break;
			_timeSinceChest = 0;
			isAvailable = false;
			_chestsOpened++;
			var log = new JObject(2) { { "id", id }, { "cost", cost.value } };
			cost.AddToLog(log, true);
			Open(log, -1);
		}

		protected void Open(JObject log, int creatureSlots)
		{
			result = Generate(creatureSlots);
			ApplyChestResult(result);
			FillLog(log, result);
			Player.current.LogAction("chest", log);
		}

		// Creatures of the player's factions, rarer ones less often; the factory makes the result of each.
		protected static void AddCreatures(List<ChestResult> result, int slots, CreatureRareness minRareness, Func<CreatureMetadata, ChestResult> make)
		{
			var player = Player.current;
			// The pool is the unlocked creatures the player's level and factions allow, sorted by
			// rareness, so each rareness forms one contiguous range.
			var pool = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= player.level && player.GetFaction(c.faction) != null,
				(a, b) => (int)a.rareness - (int)b.rareness);
			for (int i = 0; i < slots; i++)
			{
				int roll = player.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
				int rareness = roll < CommonWeight ? 0 : roll < CommonWeight + RareWeight ? 1 : roll < CommonWeight + RareWeight + EliteWeight ? 2 : 3;
				// minRareness raises a low roll. For example, a common roll for an elite-minimum
				// slot becomes elite.
				rareness = Mathf.Max(rareness, (int)minRareness);
				// If no creature of the rolled rareness remains, the draw steps down one rareness
				// at a time. If none are left at all, the slot adds nothing.
				for (; rareness >= 0; --rareness)
				{
					int start = pool.BinarySearchFirst(rareness, (c, v) => (int)c.rareness - v);
					if (start < 0)
						continue;
					int end = pool.BinarySearchFirst(rareness + 1, (c, v) => (int)c.rareness - v);
					// A negative search result is complemented into the insertion point, so end is
					// where the next rareness would begin.
					if (end < 0)
						end = ~end;
					if (end <= start)
						continue;
					int index = player.GetRandomValue(4, start, end);
					result.Add(make(pool[index]));
					// The chosen creature leaves the pool, so one call never gives the same
					// creature twice.
					pool.RemoveAt(index);
					break;
				}
			}
		}

		// The server opens the chest: the operation is reserved, applied and saved; its results come back with the save.
		protected IEnumerator ConsumeRemote(ChestType chestType, GameCost cost, bool background, ValueRef<bool> flag, int offerId)
		{
			if (flag != null)
				flag.Value = false;
			var loader = background ? null : LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);
			var operation = new ChestOperation(ExchangeOperation.GetTimestamp(), chestType, cost, (int)chestType, offerId, null);
			using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;
				if (r.status != RemoteRequestStatus.Success)
				{
					if (!background)
					{
						// Offline errors and other errors get different messages. The loading
						// popup exists only when the call is not in the background.
						AlertPopup.Create(Localization.GetMessage(r.error.CheckOffline() ? "UnitRefill.NoConnection" : "HeroItemsEnchantPopupButton.OperationError"));
						loader.Close();
					}
					yield break;
				}
				var received = r.result.Object("exchangeOperation");
				// When the server returns its own operation, that replaces the one built locally.
				if (received != null)
					operation = new ChestOperation(received);
			}
			// If the player refuses the operation, no save happens and the flag stays false.
			if (Player.current.AddExchangeOperation(operation))
			{
				var save = GlobalSingleton<SaveManager>.current.Save(Player.current, false);
				while (!save.IsCompleted)
					yield return null;
				if (flag != null)
					flag.Value = true;
			}
			if (loader)
				loader.Close();
		}

		public IEnumerator ConsumeExtraCost(GameCost cost, bool background, ValueRef<bool> flag, int offerId)
		{
			// Uses this chest's own server type, with the caller's cost, popup choice and offer.
			return ConsumeRemote(type, cost, background, flag, offerId);
		}
	}
}
