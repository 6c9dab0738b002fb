/// <summary>
/// Battle tile types
/// </summary>
public enum BattleTileType
{
	/// <summary>
	/// Undefined type
	/// </summary>
	None,

	/// <summary>
	/// Own stack location
	/// </summary>
	Self,

	/// <summary>
	/// Movement tile
	/// </summary>
	Move,

	/// <summary>
	/// Movement tile with multi-step possibilities
	/// </summary>
	MoveLast,

	/// <summary>
	/// Action target
	/// </summary>
	Action,

	/// <summary>
	/// Ability cast target
	/// </summary>
	Activate,

    /// <summary>
    /// Last member, valued 6; adding members after it leaves existing numbers unchanged.
    /// </summary>
    MoveActivate
}
