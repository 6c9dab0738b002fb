/*
 * Bit flags for clan actions; several can be combined with bitwise OR.
 */
using System;

namespace BravelandOnline.Core
{
	[Flags]
	public enum ClanPermissions
	{
		None                = 0,
		Gameplay            = 1 << 0,
		EditClan            = 1 << 1,
		PromoteCandidate    = 1 << 2,
		PromoteMember       = 1 << 3,
		PromoteElder        = 1 << 4,
		PromoteViceLeader   = 1 << 5,
		DemoteViceLeader    = 1 << 6,
		DemoteElder         = 1 << 7,
		KickCandidate       = 1 << 8,
		KickMember          = 1 << 9,
		KickElder           = 1 << 10,
		KickViceLeader      = 1 << 11,
		/// <summary>
		/// NotAllowed sets only the sign bit, so its int value is negative and equals int.MinValue.
		/// </summary>
		NotAllowed			= unchecked( (int)0x80000000 ),
	}
}
