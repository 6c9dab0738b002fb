/*
 * Weighted reference to an item resource by its index.
 */
namespace BravelandOnline
{
	public struct ItemResourcesConfigurationItem
	{
		public int itemResourceIndex;
		public int weight;
	}
}
