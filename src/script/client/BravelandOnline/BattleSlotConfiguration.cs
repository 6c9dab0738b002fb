/*
 * One battle slot holding creature metadata and a count.
 */
namespace BravelandOnline
{
	public struct BattleSlotConfiguration
	{
		public CreatureMetadata creature;
		public int count;
	}
}
