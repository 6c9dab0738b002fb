/// <summary>
/// Predefined locations if possible
/// </summary>
public enum CreatureStackAnimationLocation
{
    /// <summary>
    /// Bottom location where head nod is always up
    /// </summary>
    Bottom,
    /// <summary>
    /// Top location where head nod is always down
    /// </summary>
    Top
}
