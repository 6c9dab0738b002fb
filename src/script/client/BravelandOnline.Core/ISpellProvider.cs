/*
 * Supplies the runes value, groups of spell names as a jagged array, and lookup of an available
 * spell by name.
 */
namespace BravelandOnline.Core
{
	public interface ISpellProvider
	{
		int runes { get; }
		string[][] GetSpellNames();
		IPlayerSpellData GetAvailableSpell(string name);
	}
}
