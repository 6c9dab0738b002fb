/// <summary>
/// Currencies a task cost can be paid in: Gold or Diamonds.
/// </summary>
public enum TasksCostCurrency
{
	Gold,
	Diamonds,
}
