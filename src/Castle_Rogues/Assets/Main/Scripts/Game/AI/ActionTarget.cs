/// <summary>
/// Action target holder
/// </summary>
public struct ActionTarget
{
	/// <summary>
	/// Target stack
	/// </summary>
	public CreatureStack stack;

    /// <summary>
    /// Distance to <see cref="stack"/> where source stack can apply action
    /// </summary>
    public int distanceToAct;

	/// <summary>
	/// Position to act for current target if source is movable
	/// </summary>
	public FieldTile positionToAct;
}
