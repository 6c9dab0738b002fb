/// <summary>
/// Immediate battle command type to make any action inside battle view
/// </summary>
public enum BattleImmediateCommandType
{
    /// <summary>
    /// Player want to buy some mana
    /// </summary>
    BuyMana
}
