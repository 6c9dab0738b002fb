/*
 * WebSocket event kinds: Open, Close, Message, Pong and Error.
 */
namespace BravelandOnline
{
	public enum WebSocketEventType
	{
		Open,
		Close,
		Message,
		Pong,
		Error,
	}
}
