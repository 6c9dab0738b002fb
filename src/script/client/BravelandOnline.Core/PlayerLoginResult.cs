/*
 * Login outcomes: OK, UnknownError, ReadError, Offline or UpdateRequired.
 */
namespace BravelandOnline.Core
{
	public enum PlayerLoginResult
	{
		OK,
		UnknownError,
		ReadError,
		Offline,
		UpdateRequired,
	}
}
