/// <summary>
/// Bit flags combined per damage action; each named value sets exactly one bit.
/// </summary>
[System.Flags]
public enum ActionDamageFlags
{
    None                    = 0b0,
    ProfessionBonusFlag     = 0b1,
    CriticalNotAllowedFlag  = 0b10,
    Burning                 = 0b100,
    IgnoreStackCount        = 0b1000,
    DamageFromPlayerSpell   = 0b10000,
}
