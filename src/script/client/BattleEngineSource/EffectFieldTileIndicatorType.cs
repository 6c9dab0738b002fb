/// <summary>
/// Selects which stat indicator a field tile effect shows, or None.
/// </summary>
public enum EffectFieldTileIndicatorType
{
	None,
	Damage,
	Defense,
	Speed,
	Initiative,
}
