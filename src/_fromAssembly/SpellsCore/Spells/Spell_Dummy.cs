/// <summary>
/// A spell with no target type and no valid targets. Apply does nothing, and it asks for no
/// targeting step.
/// </summary>
public class DummySpell : Spell
{
	public override ActionTargetType GetTargetType()
	{
		return ActionTargetType.None;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		return ActionTargetCheckInfo.None;
	}

	protected override void Apply(FieldTile target)
	{
	}

	public override bool RequiresTargeting()
	{
		return false;
	}
}
