/*
 * One friend row with name, ids, clan, rating and an isSelf flag.
 */
namespace BravelandOnline
{
	public struct MyFriends
	{
		public string   name;
		public int      id;
		public int      clanId;
		public string   clanName;
		public int      rating;
		public bool     isSelf;
	}
}
