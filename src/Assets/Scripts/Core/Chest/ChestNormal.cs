using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	// The shop's normal chest: creatures for gold, for diamonds once the gold price passes the server's limit.
	public class ChestNormal : ChestShop
	{
		public const int CreatureSlots = 3;
		public const int CostBase = 1000;
		public const int CostIncrement = 1000;

		public override string id { get { return "normal"; } }
		protected override float cooldown { get { return 3600; } }
		protected override ChestType type { get { return ChestType.Normal; } }

		public bool enableForGold { get { return CostBase + CostIncrement * _chestsOpened <= Player.current.cache.vars.chestNormalCostGoldLimit; } }

		public override GameCost cost
		{
			get
			{
				return enableForGold
					? new GameCost(GameCurrency.Gold, CostBase + CostIncrement * _chestsOpened)
					: new GameCost(GameCurrency.Diamonds, Player.current.cache.vars.chestNormalCostDiamonds);
			}
		}

		public override string GetAdjective()
		{
			return Localization.GetMessage("ChestNormal.Normal");
		}

		protected override List<ChestResult> Generate(int creatureSlots)
		{
			var result = new List<ChestResult>();
			AddCreatures(result, creatureSlots < 0 ? CreatureSlots : creatureSlots, CreatureRareness.Common, c => new ChestResultUnit(c, 1));
			if (Player.current.level >= 5)
				AddXPResult(result, 0.5f);
			return result;
		}

		// Opens a chest given for free (an arena reward), with so many creatures, or the usual number for -1.
		public IEnumerator ConsumeUnconditionally(JObject extraLog, int creatureSlots)
		{
			Open(new JObject(1) { { "id", id } }.AppendExtra(extraLog), creatureSlots);
			yield break;
		}
	}
}
