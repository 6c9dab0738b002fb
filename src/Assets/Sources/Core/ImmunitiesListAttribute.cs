/// <summary>
/// Marks a string field whose value is picked from an immunities list.
/// </summary>
public class ImmunitiesListAttribute : StringSelectAttribute
{
}
