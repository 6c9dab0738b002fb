/*
 * What a chest result holds: Creatures, Spells, Resources or Random.
 */
namespace BravelandOnline
{
	public enum ChestResultType
	{
		Creatures,
		Spells,
		Resources,
		Random,
	}
}
