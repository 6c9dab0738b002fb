/// <summary>
/// Marks a string field whose value is picked as a creature swf.
/// </summary>
public class CreatureSwfSelectAttribute : StringSelectAttribute
{
}
