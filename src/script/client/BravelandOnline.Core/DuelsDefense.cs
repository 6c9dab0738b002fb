/*
 * Result of one duel defense: a name, a win flag and a rank change.
 */
namespace BravelandOnline.Core
{
	public struct DuelsDefense
	{
		public string name;
		public bool win;
		public int rankDelta;
	}
}
