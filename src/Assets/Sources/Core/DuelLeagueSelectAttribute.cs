/// <summary>
/// Marks a string field whose value is picked as a duel league.
/// </summary>
public class DuelLeagueSelectAttribute : StringSelectAttribute
{
}
