namespace BravelandOnline.Core
{
	public enum UnitType
	{
		Exclusive = 0,
		New = 1,
	}
}
