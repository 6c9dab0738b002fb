/// <summary>
/// Available phase to make some action
/// </summary>
public enum BattleTutorialDecisionPhase
{
	/// <summary>
	/// Starting selecting creature
	/// </summary>
	SelectStart = 1,

	/// <summary>
	/// Opened command ui window
	/// </summary>
	SpecialPopupStart,

	/// <summary>
	/// Select command button in open ui window
	/// </summary>
	SpecialPopupEnd,

	/// <summary>
	/// Available to switch creature in this phase
	/// </summary>
	SelectSwitch,

	/// <summary>
	/// Big ui window from command button closed
	/// </summary>
	SelectEnd
}
