/*
 * Auto battle setup with an integer cost and a float chance.
 */
namespace BravelandOnline
{
	public struct AutoBattleConfiguration
	{
		public int cost;
		public float chance;
	}
}
