/*
 * Fish item record with a name, weight and level.
 */
namespace BravelandOnline
{
	public struct ItemFish
	{
		public string name;
		public int weight;
		public int level;
	}
}
