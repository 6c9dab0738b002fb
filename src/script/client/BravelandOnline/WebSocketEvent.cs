/*
 * WebSocket event with a type and JSON, int or string payload fields.
 */
using LitJson;

namespace BravelandOnline
{
	public struct WebSocketEvent
	{
		public WebSocketEventType type;
		public JValue jsonValue;
		public int intValue;
		public string stringValue;
	}
}
