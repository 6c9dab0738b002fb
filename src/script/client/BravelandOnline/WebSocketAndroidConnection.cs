namespace BravelandOnline
{
	/// <summary>
	/// The connection DuelsMatching opens: on a device it went through Android's own websocket; here it is the same client.
	/// </summary>
	public class WebSocketAndroidConnection : WebSocketConnection
	{
		public WebSocketAndroidConnection(string url)
			: base(url)
		{
		}
	}
}
