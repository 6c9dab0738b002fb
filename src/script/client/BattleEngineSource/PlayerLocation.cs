/// <summary>
/// Placement slots for a player: Left, Right, Center and LeftBottom.
/// </summary>
public enum PlayerLocation
{
	Left,
	Right,
	Center,
	LeftBottom,
}
