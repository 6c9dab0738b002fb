/// <summary>
/// Available target sides
/// </summary>
public enum ActionTargetSide
{
    /// <summary>
    /// Enemy is 1, Ally 2, Any 3, numerically equal to Enemy | Ally.
    /// </summary>
    None = 0,
    Enemy,
    Ally,
    Any
}
