/// <summary>
/// Tile border styles: None, which is zero, or Hover.
/// </summary>
public enum FieldTileBorder
{
	None = 0,
	Hover,
}
