/*
 * Collects crafting costs. EnsureCapacity lets callers reserve room before making AddCost calls.
 */
namespace BravelandOnline
{
	public interface ICraftingCostContainer
	{
		void EnsureCapacity( int capacity );
		void AddCost( CraftingResource resource, int amount );
	}
}
