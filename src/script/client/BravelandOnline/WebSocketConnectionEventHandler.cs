/*
 * Handler that receives a WebSocket event by ref and returns a bool.
 */
namespace BravelandOnline
{
	public delegate bool WebSocketConnectionEventHandler( ref WebSocketEvent e );
}
