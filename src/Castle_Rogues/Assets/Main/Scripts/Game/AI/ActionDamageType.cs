/// <summary>
/// Damage kinds; None is -1, so Physical starts at zero.
/// </summary>
public enum ActionDamageType
{
    None = -1,
    Physical,
    Magical,
    Raw,
}
