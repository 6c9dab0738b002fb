/*
 * The free chest builds up over time. Step adds one chest per full cooldown until MaxChests are
 * waiting, then holds the timer at zero. Consume opens a waiting chest locally: it always gives
 * gold, and from a configured player level it may also give one resource. Its chance grows after
 * each miss and falls back to the start value after a hit. The count, timer and current chance are
 * saved and loaded through the JSON methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// The free chest: one comes with each cooldown, up to a few; gold, and from some level a resource more and more likely.
	public class ChestFree : Chest
	{
		public const int MaxChests = 2;
		/// <summary>
		/// Cooldown in seconds: 4 * 3600 is 14400, which is four hours.
		/// </summary>
		public const float Cooldown = 4 * 3600;
		public const int GoldDefault = 100;

		float _timeSinceChest;
		/// <summary>
		/// The current chance of a resource drop. A value of -1 means not yet set, and Consume sets
		/// it to the configured start value on first use.
		/// </summary>
		float _resourceProbability;

		public override string id { get { return "free"; } }
		public int count { get; private set; }
		/// <summary>
		/// Rounded seconds left until the next chest, never below 0.
		/// </summary>
		public int secondsToChest { get { return Mathf.Max(0, Mathf.RoundToInt(Cooldown - _timeSinceChest)); } }
		public List<ChestResult> result { get; private set; }
		public Event onUpdateChest = new Event();

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestFree.Free");
		}

		public override void Step(float dt)
		{
			if (count >= MaxChests)
				return;
			_timeSinceChest += dt;
			// A long dt can finish several cooldowns at once. With count 0, elapsed time 14000 and
			// dt 15000, elapsed becomes 29000. Two chests are added, leaving 200.
			while (_timeSinceChest >= Cooldown && count < MaxChests)
			{
				_timeSinceChest -= Cooldown;
				count++;
				onUpdateChest.Fire();
			}
			// At the cap the leftover time is dropped, and Step stops counting until a chest is
			// consumed.
			if (count >= MaxChests)
				_timeSinceChest = 0;
		}

		public override void WriteJson(JObject data)
		{
			data["count"] = count;
			data["time"] = _timeSinceChest;
			data["resourceProbability"] = _resourceProbability;
		}

		public override void ReadJson(JObject data)
		{
			// With no saved data the player starts with one chest, an empty timer and an unset
			// chance. A saved count is clamped to the range 0 to MaxChests.
			count = data == null ? 1 : Mathf.Clamp(data.Int("count"), 0, MaxChests);
			_timeSinceChest = data == null ? 0 : Math.Max(0, data.Float("time"));
			_resourceProbability = data == null ? -1 : data.Float("resourceProbability", -1);
		}

		public IEnumerator Consume()
		{
			result = null;
			// With no chest waiting, result stays null and nothing is logged.
			if (count == 0)
				yield break;
			var player = Player.current;
			var vars = player.cache.vars;
			// Uses the configured gold amount if it is positive, and 100 otherwise.
			result = new List<ChestResult> { new ChestResultGold(player.cache.goldChestFree > 0 ? player.cache.goldChestFree : GoldDefault) };
			if (player.level >= vars.freeChestResDropStartLevel)
			{
				if (_resourceProbability < 0)
					_resourceProbability = vars.freeChestResDropProbabilityStart;
				string resource;
				int amount;
				// The resource slot is generated only when the roll is under the current chance.
				// If that slot cannot produce a resource, it counts as a miss too.
				if (player.GetRandomValue(GameRandomType.Drop) < _resourceProbability && Tables.GenerateChestResourcesSlot(player, out resource, out amount))
				{
					result.Add(new ChestResultResources(resource, amount));
					_resourceProbability = vars.freeChestResDropProbabilityStart;
				}
				else
					_resourceProbability = Mathf.Min(vars.freeChestResDropProbabilityMax, _resourceProbability + vars.freeChestResDropProbabilityInc);
			}
			ApplyChestResult(result);
			// If the chests were at the cap, the timer was idle, so the countdown for the next
			// chest starts from zero now.
			if (count == MaxChests)
				_timeSinceChest = 0;
			count--;
			onUpdateChest.Fire();
			var log = new JObject(1) { { "id", id } };
			FillLog(log, result);
			player.LogAction("chest", log);
		}
	}
}
