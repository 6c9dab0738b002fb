/// <summary>
/// Animation orientation configure source
/// </summary>
public enum CreatureStackAnimationOrientation
{
    /// <summary>
    /// No configure changes for orientation
    /// </summary>
    None,
    /// <summary>
    /// Configure orientation as owner
    /// </summary>
    AsOwner,
    /// <summary>
    /// Configure orientation as target
    /// </summary>
    AsTarget
}
