/*
 * A buff that applies only effect2 after optional damage, and marks targets the effect cannot land
 * on as ActionHalf instead of Action.
 */
using FixMath.NET;

public class ActionBuffCalypsoHypnosis : ActionBuff
{
	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var result = base.MarkTarget(target, retaliation);
		// ActionHalf still passes CanTarget, so such creatures remain selectable.
		if (result == ActionTargetCheckInfo.Action)
		{
			if (target.creature)
			{
				if (!effect2.effect.CanAffect(target.creature) || !effect2.CanApply(target.creature))
				{
					return ActionTargetCheckInfo.ActionHalf;
				}
			}
		}
		return result;
	}

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		var data = effect2.PreAnimate(creature, animationSequence);
		if (damage.maxValue > 0)
		{
			creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
		}
		data.Apply(player, creature, owner.count, animationSequence);
	}
}
