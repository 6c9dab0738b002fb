/// <summary>
/// Marks a string field whose value is picked as a battle arena.
/// </summary>
public class BattleArenaAttribute : StringSelectAttribute
{
}
