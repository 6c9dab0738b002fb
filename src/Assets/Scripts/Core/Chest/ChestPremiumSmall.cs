/*
 * Small premium chest of the shop. It has a 4-hour cooldown and a diamond price of 20 plus 5 per
 * chest opened, so the third costs 30. A local opening gives three creatures, one at least rare,
 * and a small premium XP bonus. It can also be opened at no cost through the server, or generated
 * and applied directly.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	// The small premium chest: creatures for diamonds, at least one rare.
	public class ChestPremiumSmall : ChestShop
	{
		public const int CreatureSlots = 3;
		public const int CostBase = 20;
		public const int CostIncrement = 5;

		public override string id { get { return "premium_small"; } }
		protected override float cooldown { get { return 4 * 3600; } }
		protected override ChestType type { get { return ChestType.PremiumSmall; } }
		public override GameCost cost { get { return new GameCost(GameCurrency.Diamonds, CostBase + CostIncrement * _chestsOpened); } }

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestPremiumSmall.PremiumSmall");
		}

		/// <summary>
		/// The creatureSlots argument is not used: the count is always one rare-or-better slot plus
		/// two of any rareness.
		/// </summary>
		protected override List<ChestResult> Generate(int creatureSlots)
		{
			var result = new List<ChestResult>();
			AddCreatures(result, 1, CreatureRareness.Rare, c => new ChestResultUnitPremiumSmall(c, 1));
			AddCreatures(result, CreatureSlots - 1, CreatureRareness.Common, c => new ChestResultUnitPremiumSmall(c, 1));
			AddPremiumXPResult(result, 0.5f);
			return result;
		}

		/// <summary>
		/// Generates and applies the contents without paying, logging, or touching the cooldown or
		/// the opened count.
		/// </summary>
		public List<ChestResult> GenerateChestResultOld()
		{
			var result = Generate(CreatureSlots);
			ApplyChestResult(result);
			return result;
		}

		public IEnumerator ConsumeUnconditionally(JObject extraLog, ValueRef<bool> flag)
		{
			// Passed to the server at zero gold, with a loading popup and no offer id.
			return ConsumeRemote(ChestType.PremiumSmall, new GameCost(GameCurrency.Gold, 0), false, flag, -1);
		}
	}
}
