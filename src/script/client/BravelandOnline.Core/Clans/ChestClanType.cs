/*
 * Clan chest kinds. Stars 1 combines with OnlineWin 2 and with OnlineKills 4 to give 3 and 5.
 */
namespace BravelandOnline.Core
{
	public enum ChestClanType
	{
		None            = 0,
		Stars			= 1,
		OnlineWin		= 2,
		StarsOnlineWin	= 3,
		OnlineKills		= 4,
		StarsOnlineKills = 5,
	}
}
