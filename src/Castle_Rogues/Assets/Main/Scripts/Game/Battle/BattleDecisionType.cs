/// <summary>
/// Available action types
/// </summary>
public enum BattleDecisionType
{
	/// <summary>
	/// Undefined decision
	/// </summary>
	None,

    /// <summary>
    /// Force exit from battle without win result
    /// </summary>
    Exit,

	/// <summary>
	/// Move command
	/// </summary>
	Move,

    /// <summary>
    /// Wait command
    /// </summary>
    Wait,

	/// <summary>
	/// Defend command
	/// </summary>
	Defend,

	/// <summary>
	/// Default action
	/// </summary>
	DefaultAction,

	/// <summary>
	/// Special action
	/// </summary>
	SpecialAction,

	/// <summary>
	/// Spell action
	/// </summary>
	SpellAction,

	/// <summary>
	/// Cast ability action
	/// </summary>
	Activate,

	/// <summary>
	/// End of battle
	/// </summary>
	EndBattle,

    /// <summary>
    /// Skip command
    /// </summary>
    Skip,

    /// <summary>
    /// Kill creature
    /// </summary>
    Kill,

	/// <summary>
	/// No operation
	/// </summary>
	Nop,

	/// <summary>
	/// Cancel battle
	/// </summary>
	CancelBattle
}
