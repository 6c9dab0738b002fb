/// <summary>
/// Currencies an item cost can be paid in: Gold or Diamonds.
/// </summary>
public enum ItemCostCurrency
{
	Gold,
	Diamonds,
}
