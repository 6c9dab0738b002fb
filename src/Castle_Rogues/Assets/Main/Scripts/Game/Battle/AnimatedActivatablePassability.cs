/// <summary>
/// How an animated activatable object can be passed
/// </summary>
public enum AnimatedActivatablePassability
{
    /// <summary>
    /// None is 0 and the default; the other values run 1 to 3.
    /// </summary>
    None = 0,
    StepOnly,
    PassButStop,
    Full
}
