/// <summary>
/// Action target check mode
/// </summary>
public enum ActionTargetCheckInfo
{
    /// <summary>
    /// Don't check action target
    /// </summary>
    None,
    /// <summary>
    /// Check action target availability in current state (with some exceptions)
    /// </summary>
    Action,
    /// <summary>
    /// Check movement then action target availability in current state plus some additional conditions after moving
    /// </summary>
    MoveAndAction,
    /// <summary>
    /// Check action target availability in current state plus some additional conditions after moving
    /// </summary>
    ActionHalf,
    /// <summary>
    /// Check for hinting
    /// </summary>
    Hint
}
