/*
 * Rolls a chest's coin reward, either once or scaled by the owner's starting stack size.
 */
using RalteNex;
public class ActionChest : ActionChestBase
{
	public bool coinsCountAbsolute;
	public int coinsMin = 1;
	public int coinsMax = 1;

	protected override bool GetReward(out int coins)
	{
		if (owner != null && !coinsCountAbsolute)
		{
			int startCount = owner.startCount;

			int first = 0;
			// Each of the first ten units of startCount rolls separately, and any remainder
			// multiplies one further roll. For example, startCount 25 gives ten summed rolls plus
			// 15 times one roll.
			for (int i = 0; i < 10 && startCount > 0; i++, startCount--)
			{
				first += SingletonBehaviour<BattleScene>.current.random.Range(coinsMin, coinsMax + 1);
			}

			coins = first + startCount * SingletonBehaviour<BattleScene>.current.random.Range(coinsMin, coinsMax + 1);
		}
		else
		{
			coins = SingletonBehaviour<BattleScene>.current.random.Range(coinsMin, coinsMax + 1);
		}

		// The reward counts when coins are positive, or whenever coinsMax is negative.
		return coins > 0 || coinsMax < 0;
	}
}
