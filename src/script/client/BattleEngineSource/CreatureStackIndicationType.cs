/// <summary>
/// Selects what a creature stack's indicator shows: nothing, a count, or Boss.
/// </summary>
public enum CreatureStackIndicationType
{
	None,
	Count,
	Boss,
}
