/// <summary>
/// Available tutorial commands
/// </summary>
public enum BattleTutorialCommand
{
	/// <summary>
	/// Starts at 1, so 0 matches no command; EndTurn is 5.
	/// </summary>
	Move = 1,
	Defense,
	DefaultAction,
	SpecialAction,
	EndTurn
}
