/// <summary>
/// Both is 0 and therefore the default for unset fields.
/// </summary>
public enum CreatureDefenseItemEffectType
{
    /// <summary>
    /// Defense effects from item to all damages
    /// </summary>
    Both,
    /// <summary>
    /// Defense effects from item to Physical
    /// </summary>
    Physical,
    /// <summary>
    /// Defense effects from item to Magical
    /// </summary>
    Magical
}
