/*
 * Holds one clan's summary: name, rating, size, minimum rating and entry type.
 */
namespace BravelandOnline.Core
{
	public struct Clans
	{
		public string name;
		public int rating;
		public int size;
		public int minRating;
		public ClanEntryType type;
	}
}
