/*
 * Describes an action that can never be used: it has no target type, is never available, marks no
 * targets, applies nothing and never retaliates.
 */
using FixMath.NET;

public class ActionDummy : CreatureAction
{
	public override ActionTargetType GetTargetType()
	{
		return ActionTargetType.None;
	}

	public override bool IsAvailable()
	{
		return false;
	}

	protected override void Apply(FieldTile target)
	{
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		return ActionTargetCheckInfo.None;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	/// <summary>
	/// Returns a distance of -1 and no source tile.
	/// </summary>
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		from = null;

		return -1;
	}
}
