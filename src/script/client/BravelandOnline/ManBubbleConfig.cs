/*
 * Bubble config with a message and an isFixed flag.
 */
namespace BravelandOnline
{
	public struct ManBubbleConfig
	{
		public string message;
		public bool isFixed;
	}
}
