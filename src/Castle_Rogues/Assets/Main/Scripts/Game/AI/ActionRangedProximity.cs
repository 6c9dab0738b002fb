/// <summary>
/// Ranged action proximity rule; Allowed is the default zero value.
/// </summary>
public enum ActionRangedProximity
{
    Allowed,
    Melee,
    Disallowed
}
