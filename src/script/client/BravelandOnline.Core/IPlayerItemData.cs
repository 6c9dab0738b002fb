/*
 * Read-only view of a player's item: name, item, level and amount.
 */
namespace BravelandOnline.Core
{
	public interface IPlayerItemData 
	{
		string name { get; }
		Item item { get; }
		int level { get; }
		int amount { get; }
	}
}
