/*
 * Receives a WebSocket event by ref, so it can change the event, along with its connection, and
 * returns a bool.
 */
namespace BravelandOnline
{
	public interface IWebSocketEventFilter
	{
		bool Filter( ref WebSocketEvent e, WebSocketConnection connection );
	}
}
