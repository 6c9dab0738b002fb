/*
 * Clan roles with explicit values, Candidate 0 through ViceLeader 4; End is 5.
 */
namespace BravelandOnline.Core
{
	public enum ClanRole
	{
		Candidate = 0,
		Leader = 1,
		Member = 2,
		Elder = 3,
		ViceLeader = 4,

		End,
	}
}
