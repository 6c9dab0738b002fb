/// <summary>
/// Marks a string field whose value is picked as a creature type.
/// </summary>
public class CreatureTypeAttribute : StringSelectAttribute
{
}
