/// <summary>
/// Selects the defense kind: All is explicitly zero, followed by Physical and Magical.
/// </summary>
public enum Defense
{
	All = 0,
	Physical,
	Magical,
}
