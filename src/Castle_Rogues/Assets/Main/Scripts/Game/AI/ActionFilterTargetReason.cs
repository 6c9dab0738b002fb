/// <summary>
/// Unknown is 0, so an unset value reads as Unknown, not None.
/// </summary>
public enum ActionFilterTargetReason
{
    /// <summary>
    /// Unknown reason due to undefined conditions
    /// </summary>
    Unknown,

    /// <summary>
    /// Without any special reasons
    /// </summary>
    None,

    /// <summary>
    /// Immunity to choosen damage type
    /// </summary>
    Immunity
}
