/// <summary>
/// Available target flags
/// </summary>
[System.Flags]
public enum ActionTargetType
{
    None = 0,
    Enemy = 1,
    Ally = 2,
    AnyCreature = Enemy | Ally,
    /// <summary>
    /// FreeTile is 4, so AnyTile combines all three bits into 7.
    /// </summary>
    FreeTile = 1 << 2,
    AnyTile = AnyCreature | FreeTile
}
