/// <summary>
/// Tile highlight kinds: None is zero, and End aliases CantTarget, the last value at 12.
/// </summary>
public enum FieldTileAccent
{
	None = 0,

	Selected,
	Move,
	MoveLast,
	Enemy,
	EnemyHalf,
	Ally,
	Neutral,
	Obstacle,
	TargetTile,
	InfernalPoint,
	Selected2,
	CantTarget,

	End = CantTarget
}
