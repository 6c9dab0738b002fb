/// <summary>
/// Source to get Creature instance
/// </summary>
public enum CreatureStackAnimationConfigureSource
{
    /// <summary>
    /// None of sources, it will be treated as warning or error for specified animation
    /// </summary>
    None,
    /// <summary>
    /// Animation owner
    /// </summary>
    Owner,
    /// <summary>
    /// Animation target
    /// </summary>
    Target,
    /// <summary>
    /// Animation current stack which "inserted" into target
    /// </summary>
    CurrentStack,
    /// <summary>
    /// Extra custom creature 1
    /// </summary>
    Extra1,
    /// <summary>
    /// Extra custom creature 2
    /// </summary>
    Extra2
}
