/*
 * Runs a free scroll chest that refills over time and hands out randomly drawn spell scrolls. Step
 * turns elapsed time into stored scrolls, up to MaxScroll. WriteJson and ReadJson persist the
 * count and the partial timer, and Consume spends one stored scroll. The static Consume and
 * GenerateChestResult pick tiered spells and apply them to the player, and ScrollNormal and
 * ScrollPremium also call them with their own scroll counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ScrollFree : Chest
	{
		public const string Id = "scroll_free";
		public const int MaxScroll = 2;
		public const int CountScroll = 1;
		/// <summary>
		/// 23 hours in seconds (82800); the timer only advances while count is below MaxScroll.
		/// </summary>
		public const float Cooldown = 23*60*60;
		/// <summary>
		/// The three weights total 380: a roll below 300 gives tier 1, a roll below 370 gives tier
		/// 2, and any higher roll gives tier 3.
		/// </summary>
		public const int CommonWeight = 300;
		public const int RareWeight = 70;
		public const int EliteWeight = 10;

		public override string id { get { return Id; } }
		public int count { get; private set; }
		private float _timeSinceScroll;
		public int secondsToChest { get { return Mathf.Max(0, Mathf.RoundToInt(Cooldown - _timeSinceScroll)); } }
		public Event onUpdateScroll = new Event();

		public override string GetAdjective()
		{
			return Localization.GetMessage("ScrollFree.FreeScroll");
		}

		public override void Step(float dt)
		{
			if (count < MaxScroll)
			{
				_timeSinceScroll += dt;
				// The loop handles a large dt such as a long gap: from count 0 and time 0, a dt of
				// 82800+500 gives count 1 with 500 s carried over, while a dt covering two
				// cooldowns stops at MaxScroll.
				while (_timeSinceScroll >= Cooldown)
				{
					_timeSinceScroll -= Cooldown;
					count++;
					onUpdateScroll.Fire();

					if (count >= MaxScroll)
					{
						// At the cap the leftover time is dropped, so the next scroll needs a full
						// cooldown after one is consumed.
						_timeSinceScroll = 0;
						break;
					}
				}
			}
		}

		public override void WriteJson(JObject data)
		{
			data["count"] = count;
			// Time is saved only while refilling, and ReadJson treats a capped count as zero
			// elapsed time.
			if (count < MaxScroll)
			{
				data["time"] = _timeSinceScroll;
			}
		}

		public override void ReadJson(JObject data)
		{
			// With no saved data the player starts with one scroll ready and an empty timer.
			if (data == null)
			{
				count = CountScroll;
				_timeSinceScroll = 0;
				return;
			}

			// Clamping keeps the loaded count within 0..MaxScroll and the elapsed time
			// non-negative.
			count = Mathf.Clamp(data.Int("count"), 0, MaxScroll);
			_timeSinceScroll = Math.Max(0, data.Float("time"));
			if (count == MaxScroll)
			{
				_timeSinceScroll = 0;
			}
		}

		public List<ChestResult> Consume()
		{
			// Returns null without drawing when nothing is stored; the count drops only after a
			// successful draw.
			if (count == 0)
				return null;

			var result = Consume(CountScroll);
			if (result == null)
				return null;

			count--;
			onUpdateScroll.Fire();

			var log = new JObject()
			{
				{"id", id},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}

		//для офферов
		public List<ChestResult> ConsumeForOffer()
		{
			// Draws one scroll without touching the stored count or the timer.
			var result = Consume(CountScroll);
			if (result == null)
				return null;

			var log = new JObject()
			{
				{"id", id},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}

		public static List<ChestResult> Consume(int countScroll)
		{
			var result = GenerateChestResult(countScroll);

			// The order is randomized, then each result is applied to the player, so callers
			// receive results that are already applied.
			result.Shuffle();

			// apply it
			for (var i = 0; i < result.Count; i++)
			{
				result[i].Apply();
			}

			return result;
		}

		public static List<ChestResult> GenerateChestResult(int countScroll)
		{
			List<ChestResult> result = new List<ChestResult>(countScroll);
			var faction = Player.current.currentFaction != null
				? Player.current.currentFaction.faction
				: CreatureFaction.Knights;

			// Spells of the current faction, or of Knights when none is set, sorted by ascending
			// tier so that each tier forms a contiguous range for the binary searches below.
			List<Spell> spellsFaction = Spell.FindFilterSort(a => Tables.Factions[(int)faction].HasSpells(a.className), (a, b) => a.tier - b.tier);
            List<Spell> spellsAll = null;
			List<string> bannedSpells = new List<string>(countScroll);
			
			// countOpenedScrollSlice counts every scroll drawn across calls. While it is at most
			// 3, draws come from the faction list. After that they come from a list of all spells,
			// built once per call and leaving out spells already drawn in this call.
			for (var i = 0; i < countScroll; i++)
			{
				//генерация только фракционных свитков даёт низкие тиры, потому первые 4 "выплаты" берутся из фракционных
				List<Spell> sourceSpell = Player.current.variables.Int("countOpenedScrollSlice") <= 3
					? spellsFaction
					: spellsAll != null
						? spellsAll
						: spellsAll = Spell.FindFilterSort(c => !bannedSpells.Contains(c.className), (a, b) => a.tier - b.tier);
				
				int weight = Player.current.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight);
				int tier;
				
				// draw slice
				if (weight < CommonWeight)
				{
					// it's gonna be COMMON SLICE!
					tier = 1;
				}
				else if (weight < CommonWeight + RareWeight)
				{
					// it's gonna be RARE SLICE!
					tier = 2;
				}
				else
				{
					// it's gonna be EPIC SLICE!
					tier = 3;
				}

				// If the rolled tier has no spells left, lower tiers are tried down to 0. When
				// none remain, this iteration adds nothing, so the result can be shorter than
				// countScroll.
				while (tier >= 0)
				{
					int indexMin = sourceSpell.BinarySearchFirst(tier, (c, v) => c.tier - v);

					if (indexMin >= 0)
					{
						// A negative result for the next tier is complemented into its insertion
						// point, which marks the end of the current tier's range.
						int indexMax = sourceSpell.BinarySearchFirst(tier + 1, (c, v) => c.tier - v);

						if (indexMax < 0)
						{
							indexMax = ~indexMax;
						}

						int randomIndex = Player.current.GetRandomValue(4, indexMin, indexMax);
						
						var temp = sourceSpell[randomIndex];
						// Removing the drawn spell and banning its name keeps the same spell from
						// being drawn twice in one call.
						sourceSpell.RemoveAt(randomIndex);
						bannedSpells.Add(temp.className);
						
						Player.current.variables["countOpenedScrollSlice"] = Player.current.variables.Int("countOpenedScrollSlice") + 1;
						result.Add(new ChestResultScroll(temp, 1));
						break;
					}

					-- tier;
				}
			}

			return result;
		}
	}
}
