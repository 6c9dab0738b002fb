/*
 * Pairs a faction name with an integer amount for duels.
 */
namespace BravelandOnline.Core 
{
	public struct DuelsFactionUnit
	{
		public string faction;
		public int amount;
	}
}
