/// <summary>
/// What the player is choosing: the kind of action, the action and its target
/// </summary>
public struct BattlePlayerDecision
{
	public BattleDecisionType type;
	public ActionBase action;
	public FieldTile target;
	public bool cancel;

	public BattlePlayerDecision(BattleDecisionType type, ActionBase action)
	{
		this.type = type;
		this.action = action;
		target = null;
		cancel = false;
	}
}
