/// <summary>
/// Sides a participant can belong to: Player, Enemy, Neutral or Ally.
/// </summary>
public enum PlayerSide
{
	Player,
	Enemy,
	Neutral,
	Ally,
}
