/// <summary>
/// Spell schools with fixed numbers, from None at zero through Mystics at seven.
/// </summary>
public enum SpellSchool
{
	None               = 0,
	Ice                = 1,
	Fire               = 2,
	Courage            = 3,
	Darkness           = 4,
	Nature             = 5,
	Rage               = 6,
	Mystics            = 7,
}
