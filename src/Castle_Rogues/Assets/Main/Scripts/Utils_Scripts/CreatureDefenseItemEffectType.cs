public enum CreatureDefenseItemEffectType
{
    /// <summary>
    /// Defense effects from item to all damages
    /// </summary>
    All,
    /// <summary>
    /// Defense effects from item to Physical
    /// </summary>
    Physical,
    /// <summary>
    /// Defense effects from item to Magical
    /// </summary>
    Magical
}
