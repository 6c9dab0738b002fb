/*
 * Runs a diamond-priced book set that yields five scrolls per opening through ScrollFree.Consume.
 * It has no timer, so Step does nothing. The only saved state is the number of sets opened, which
 * sets the price.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	public class ScrollPremium : Chest
	{
		public const string Id = "scroll_premium";
		public const int CountScroll = 5;
		public const int CostBase = 40;
		public const int CostIncrement = 5;

		private int _booksOpened;

		/// <summary>
		/// After 3 openings the price is 40 + 3*5 = 55 diamonds.
		/// </summary>
		public int cost{ get { return CostBase + _booksOpened*CostIncrement; } }

		public override string id { get { return Id; } }

		public override string GetAdjective()
		{
			return Localization.GetMessage("ScrollPremium.BookSet");
		}

		public override void Step(float dt)
		{
		}

		public override void WriteJson(JObject data)
		{
			data["opened"] = _booksOpened;
		}

		public override void ReadJson(JObject data)
		{
			if (data == null)
			{
				_booksOpened = 0;
				return;
			}
			_booksOpened = Mathf.Max(0, data.Int("opened"));
		}

		public List<ChestResult> Consume()
		{
			var cost = this.cost;
			
			// If the diamonds cannot be spent, this returns null before any scroll is drawn.
			if (!Player.current.SpendDiamonds(cost, "Scroll", id))
				return null;

			var result = ScrollFree.Consume(CountScroll);
			if(result == null)
				return result;

			_booksOpened++;

			var log = new JObject()
			{
				{"id", id},
				{"cost", cost},
				{"diamonds", -cost},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}

		//для офферов
		public List<ChestResult> ConsumeForOffer()
		{
			// Offer path: draws without spending diamonds, yet still raises the opened count and
			// so the next price.
			var result = ScrollFree.Consume(CountScroll);
			if(result == null)
				return result;

			_booksOpened++;

			var log = new JObject()
			{
				{"id", id},
				{"cost", cost},
				{"diamonds", -cost},
			};
			FillLog(log, result);
			Player.current.LogAction("chest", log);

			return result;
		}
	}
}
