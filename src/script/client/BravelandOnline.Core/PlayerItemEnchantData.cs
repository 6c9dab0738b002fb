/*
 * Enchantment record with a name, a client timestamp and the time left.
 */
namespace BravelandOnline.Core
{
	public struct PlayerItemEnchantData
	{
		public string name;
		public long clientTimestamp;
		public float timeLeft;
	}
}
