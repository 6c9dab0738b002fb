/*
 * Ladder row with rank, rating, name and an isSelf flag.
 */
namespace BravelandOnline.Core
{
	public struct DuelsLadderEntry
	{
		public int		rank;
		public int		rating;
		public string	name;
		public bool		isSelf;
	}
}
