/// <summary>
/// Self is 0, so a default-initialized value targets the dead stack.
/// </summary>
public enum ActionOnCreatureDeathTarget
{
    /// <summary>
    /// The dead stack itself
    /// </summary>
    Self,

    /// <summary>
    /// The killer of the stack
    /// </summary>
    Killer
}
