/// <summary>
/// Classifies field objects as Unknown, Placeable or Creature.
/// </summary>
public enum FieldObjectType
{
	Unknown,
	Placeable,
	Creature,
}
