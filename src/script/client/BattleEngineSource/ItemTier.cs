/// <summary>
/// Item tier names: None is 0, Wood is 1 and Adamant is 9.
/// </summary>
public enum ItemTier
{
	None,
	Wood,
	Stone,
	Copper,
	Bronze,
	Silver,
	Gold,
	Platinum,
	Titan,
	Adamant,
}
