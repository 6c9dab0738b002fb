/*
 * Runs a gold-priced book chest that yields two scrolls per opening through ScrollFree.Consume and
 * then locks for an hour. Step counts down the lockout. The opened count raises the price of each
 * later purchase. WriteJson and ReadJson persist availability, the opened count and the partial
 * timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ScrollNormal : Chest
	{
		public const string Id = "scroll_normal";
		public const int CountScroll = 2;
		public const int CostBase = 500;
		public const int CostIncrement = 1000;
		public const int CostPerScroll = 0;
		/// <summary>
		/// One hour in seconds (3600).
		/// </summary>
		public const float Cooldown = 1*60*60;

		public bool isAvailable { get; protected set; }
		private float _timeSinceChest;
		public int secondsToChest { get { return Mathf.Max(0, Mathf.RoundToInt(Cooldown - _timeSinceChest)); } }
		private int _bookOpened;
		/// <summary>
		/// Grows with each book opened: after 2 openings the price is 500 + 1000*2 = 2500, plus
		/// allCountSlice times CostPerScroll, which is 0 here.
		/// </summary>
		public int cost { get{ return CostBase + CostIncrement * _bookOpened + Player.current.allCountSlice * ScrollNormal.CostPerScroll; } }

		public override string id { get { return Id; } }

		public override string GetAdjective()
		{
			return Localization.GetMessage("ScrollNormal.Book");
		}

		public override void Step(float dt)
		{
			if (!isAvailable)
			{
				_timeSinceChest += dt;
				// Time past the cooldown is not carried over, since only one book can be pending.
				if (_timeSinceChest >= Cooldown)
				{
					_timeSinceChest = 0;
					isAvailable = true;
				}
			}
		}

		public override void WriteJson(JObject data)
		{
			data["available"] = isAvailable;
			data["opened"] = _bookOpened;
			if (!isAvailable)
			{
				data["time"] = _timeSinceChest;
			}
		}

		public override void ReadJson(JObject data)
		{
			if (data == null)
			{
				isAvailable = true;
				_bookOpened = 0;
				_timeSinceChest = 0;
				return;
			}
			isAvailable = data.Bool("available");
			_bookOpened = Mathf.Max(0, data.Int("opened"));
			// Saved time is ignored once the book is available, matching WriteJson, which omits it
			// then.
			_timeSinceChest = isAvailable ? 0 : Math.Max(0, data.Float("time"));
		}

		public List<ChestResult> Consume()
		{
			var cost = this.cost;
			
			// Availability is checked before spending, so no gold is taken during the cooldown.
			// The price is captured first, so the log records the charged amount before the
			// increment of _bookOpened raises it.
			if (!isAvailable || !Player.current.SpendGold(cost))
				return null;

			var result = ScrollFree.Consume(CountScroll);
			if (result == null)
				return null;

			_timeSinceChest = 0;
			isAvailable = false;
			_bookOpened++;

			var log = new JObject()
			{
				{"id", id},
				{"cost", cost},
				{"gold", -cost},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}

		//для офферов
		public List<ChestResult> ConsumeForOffer()
		{
			// Offer path: skips the availability check and the gold cost and leaves the cooldown
			// untouched, but still raises the opened count and so the future price.
			var result = ScrollFree.Consume(CountScroll);
			if (result == null)
				return null;

			_bookOpened++;

			var log = new JObject()
            {
				{"id", id},
				{"cost", cost},
				{"gold", -cost},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}

		public int Cost()
		{
			return CostBase + CostIncrement * _bookOpened;
		}
	}
}
