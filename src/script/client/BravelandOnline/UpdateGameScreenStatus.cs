/*
 * Reasons for the update screen: update available, server maintenance, server offline, or offline
 * limit exceeded.
 */
namespace BravelandOnline
{
	public enum UpdateGameScreenStatus
	{
		UpdateAvailable,
		ServerMaintenance,
		ServerOffline,
		ExceededOffline,
	}
}
