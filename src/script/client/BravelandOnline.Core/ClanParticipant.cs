/*
 * One clan member's name, rating, stars and role.
 */
namespace BravelandOnline.Core
{
	public struct ClanParticipant
	{
		public string name;
		public int rating;
		public int stars;
		public ClanRole role;
	}
}
