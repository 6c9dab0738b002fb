/*
 * Sizes a chest's coin reward from the CPU player's army, with a minimum of one coin.
 */
using BravelandOnline;
using UnityEngine;
using RalteNex;

public class ActionChestBandit : ActionChestBase
{
	public float minPercent = 0.3f;
	public float maxPercent = 0.5f;

	protected override bool GetReward(out int coins)
	{
		BattleConfiguration cfg = SingletonBehaviour<BattleScene>.current.configuration;

		if (cfg == null)
		{
			coins = 1;

			return true;
		}

		// Coins are a random fraction between minPercent and maxPercent of the army's full
		// leadership, times 0.05 and rounded. For example, leadership 1000 with fraction 0.4 gives
		// 20.
		coins = Mathf.Max(1, Mathf.RoundToInt(SingletonBehaviour<BattleScene>.current.random.Range(minPercent, maxPercent) * BattleConfiguration.CalcFullLeadership(SingletonBehaviour<BattleScene>.current.cpuPlayer.totalArmy) * 0.05f));
		
		return true;
	}
}
