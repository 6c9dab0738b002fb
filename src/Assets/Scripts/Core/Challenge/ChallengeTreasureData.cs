/*
 * Plain data holders for a challenge treasure: an enemy id with its count, and the gold
 * coefficient, challenges and loot.
 */
using BravelandOnline.Core;

namespace BravelandOnline
{
	public struct ChallengeTreasureDataEnemy
	{
		public string id;
		public int count;

		public ChallengeTreasureDataEnemy(string id, int count)
		{
			this.id = id;
			this.count = count;
		}
	}

	public class ChallengeTreasureData
	{
		public float coeffGold;
		public ChallengeTreasure[] challenge;
		public ItemResourcesConfiguration loot;
	}
}
