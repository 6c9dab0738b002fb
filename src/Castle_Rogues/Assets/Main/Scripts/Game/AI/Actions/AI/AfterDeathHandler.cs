/// <summary>
/// Delegate to handle calling on (killer/stack) death
/// </summary>
public delegate void AfterDeathHandler(CreatureStack target);
