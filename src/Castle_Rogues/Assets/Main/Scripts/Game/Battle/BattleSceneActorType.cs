/// <summary>
/// Battle actors types
/// </summary>
public enum BattleSceneActorType
{
    /// <summary>
    /// Creature with turns
    /// </summary>
    Creature,

    /// <summary>
    /// Instant actor like summons
    /// </summary>
    InstantCreature
}
