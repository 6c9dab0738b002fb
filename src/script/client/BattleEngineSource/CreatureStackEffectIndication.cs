/// <summary>
/// Marks whether an effect shows as positive, negative, both or neither.
/// </summary>
public enum CreatureStackEffectIndication
{
	None,
	Positive,
	Negative,
	Both,
}
