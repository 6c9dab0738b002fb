/*
 * Enumerates the outcomes of a save attempt, from Unknown through the failure cases to OK.
 */
namespace BravelandOnline.Core
{
	public enum SaveManagerSaveResultStatus
	{
		Unknown,
		NotSaved,
		LocalOnly,
		NotAuthenticated,
		InvalidVersion,
		RemoteError,
		Offline,
		ExceedTimeOffline,
		OK,
	}
}
