/*
 * Remote request states: Success, Working, Error or Disposed; Success is the zero default.
 */
namespace BravelandOnline.Core
{
	public enum RemoteRequestStatus
	{
		Success,
		Working,
		Error,
		Disposed,
	}
}
