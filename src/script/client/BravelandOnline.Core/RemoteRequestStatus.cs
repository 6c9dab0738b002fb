namespace BravelandOnline.Core
{
	public enum RemoteRequestStatus
	{
		OK,
		Working,
		Error,
		Disposed,
	}
}
