/*
 * Tags units with fixed numeric categories: Exclusive 0, New 1 and PvE 2.
 */
namespace BravelandOnline.Core
{
	public enum UnitType
	{
		Exclusive = 0,
		New = 1,
		PvE = 2,
	}
}
