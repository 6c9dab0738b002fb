/// <summary>
/// Available phases in battle
/// </summary>
public enum BattleTutorialPhase
{
	/// <summary>
	/// Before initialization of battle
	/// </summary>
	BattleStart = 1,

	/// <summary>
	/// Round start
	/// </summary>
	RoundStart,

	/// <summary>
	/// Current creature turn start
	/// </summary>
	TurnStart,

	/// <summary>
	/// Player is deciding
	/// </summary>
	Decide,

	/// <summary>
	/// Player made a decision
	/// </summary>
	Decided,

	/// <summary>
	/// Creature has done an action
	/// </summary>
	ActionEnd,

	/// <summary>
	/// Preparation for next turn
	/// </summary>
	TurnEnd,

	/// <summary>
	/// End of round
	/// </summary>
	RoundEnd,

	/// <summary>
	/// Battle has been ended
	/// </summary>
	BattleEnd
}
