/*
 * One enemy unit entry for duels: a type string and a count.
 */
namespace BravelandOnline.Core
{
	public struct DuelsEnemyUnit
	{
		public string type;
		public int count;
	}
}
