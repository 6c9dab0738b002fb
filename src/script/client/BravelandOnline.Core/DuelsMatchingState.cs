/*
 * Duel matching states: Unknown and the end outcomes come first, then the stages from
 * RequestingDuels to Ready.
 */
namespace BravelandOnline.Core
{
	public enum DuelsMatchingState
	{
		Unknown,
		Error,
		Timeout,
		Disposed,
		Canceled,

		RequestingDuels,
		Offline,
		Connecting,
		Registering,
		Waiting,
		Ready,
	}
}
