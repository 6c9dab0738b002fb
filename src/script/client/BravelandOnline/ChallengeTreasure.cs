/*
 * Challenge treasure with bundle and portrait names and an array of enemies.
 */
namespace BravelandOnline
{
	public struct ChallengeTreasure
	{
		public string bundle;
		public string portrait;
		public ChallengeTreasureDataEnemy[] enemies;
	}
}
