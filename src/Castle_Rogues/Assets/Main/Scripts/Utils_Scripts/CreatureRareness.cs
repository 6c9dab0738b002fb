/// <summary>
/// Creature rareness
/// </summary>
public enum CreatureRareness
{
    /// <summary>
    /// Explicit values 0 to 3 keep each rank fixed if members are reordered.
    /// </summary>
    Common = 0,
    Rare = 1,
    Elite = 2,
    Legend = 3
}
