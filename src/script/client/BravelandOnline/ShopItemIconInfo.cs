/*
 * Shop icon placement: sprite bundle, sprite, scale, and a Center or Bottom position.
 */
namespace BravelandOnline
{
	public struct ShopItemIconInfo
	{
		public PPSpriteBundle bundle;
		public string sprite;
		public float scale;
		public ShopItemIconPosition position;

	};

	public enum ShopItemIconPosition
	{
		Center,
		Bottom,
	}
}
