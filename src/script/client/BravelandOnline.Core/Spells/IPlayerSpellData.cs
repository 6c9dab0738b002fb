/*
 * Read-only view of a player's spell: name, level and slice count.
 */
namespace BravelandOnline.Core
{
	public interface IPlayerSpellData
	{
		string name { get; }
		int level { get; }
		int sliceCount { get; }
	}
}
