/// <summary>
/// Mode to close battle
/// </summary>
public enum BattleWinMode
{
    /// <summary>
    /// Undefined mode
    /// </summary>
    None,

    /// <summary>
    /// Normal battle end
    /// </summary>
    Normal,

    /// <summary>
    /// Immediate surrender
    /// </summary>
    Surrender,

    /// <summary>
    /// Cancel battle and go back
    /// </summary>
    CancelBattle
}
