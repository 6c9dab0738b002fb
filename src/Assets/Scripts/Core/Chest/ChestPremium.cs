/*
 * Premium chest of the shop. It has a 24-hour cooldown and a diamond price of 60 plus 10 per chest
 * already opened, so the third purchase costs 80. A local opening generates five creature slots,
 * the first at least elite, plus premium XP. The other entry points pass an opening to the server
 * through ConsumeRemote, at zero gold cost or at a cost given by the caller.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	// The premium chest: creatures for diamonds, at least one elite; the legend chest adds a legendary one.
	public class ChestPremium : ChestShop
	{
		public const int CreatureSlots = 5;
		public const int CostBase = 60;
		public const int CostIncrement = 10;

		public override string id { get { return "premium"; } }
		protected override float cooldown { get { return 24 * 3600; } }
		protected override ChestType type { get { return ChestType.Premium; } }
		public override GameCost cost { get { return new GameCost(GameCurrency.Diamonds, CostBase + CostIncrement * _chestsOpened); } }

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestPremium.Premium");
		}

		/// <summary>
		/// The creatureSlots argument is not used here: the count is always one elite-or-better
		/// slot plus four slots of any rareness.
		/// </summary>
		protected override List<ChestResult> Generate(int creatureSlots)
		{
			var result = new List<ChestResult>();
			AddCreatures(result, 1, CreatureRareness.Elite, c => new ChestResultUnitPremium(c, 1));
			AddCreatures(result, CreatureSlots - 1, CreatureRareness.Common, c => new ChestResultUnitPremium(c, 1));
			AddPremiumXPResult(result, 3f);
			return result;
		}

		public IEnumerator ConsumeUnconditionally(JObject extraLog, ValueRef<bool> flag)
		{
			// Zero gold cost, a visible loading popup and no offer id, which is -1.
			return ConsumeRemote(ChestType.Premium, new GameCost(GameCurrency.Gold, 0), false, flag, -1);
		}

		public IEnumerator ConsumeWithLegendUnconditionally(JObject extraLog)
		{
			// The server-side chest type PremiumWithLegend. No flag is passed, so the caller
			// cannot tell whether the save finished.
			return ConsumeRemote(ChestType.PremiumWithLegend, new GameCost(GameCurrency.Gold, 0), false, null, -1);
		}

		public IEnumerator ConsumeWithLegendExtraCost(GameCost cost, bool background, ValueRef<bool> flag, int offerId)
		{
			// The caller chooses the price, whether a popup shows, and which offer is logged.
			return ConsumeRemote(ChestType.PremiumWithLegend, cost, background, flag, offerId);
		}
	}
}
