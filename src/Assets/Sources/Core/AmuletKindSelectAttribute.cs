/// <summary>
/// Marks a string field whose value is picked as an amulet kind.
/// </summary>
public class AmuletKindSelectAttribute : StringSelectAttribute
{
}
