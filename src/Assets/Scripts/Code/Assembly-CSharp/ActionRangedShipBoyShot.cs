/*
 * Marks a target as ActionHalf instead of Action when any of the action's effects cannot be
 * applied to that creature, or carries an effect that cannot affect it; other marks pass through
 * unchanged.
 */
using System;

public class ActionRangedShipBoyShot : ActionRanged
{
	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		ActionTargetCheckInfo actionTargetCheckInfo = base.MarkTarget(target, retaliation);
		if (actionTargetCheckInfo == ActionTargetCheckInfo.Action && target.creature && this.effects != null)
		{
			for (int i = 0; i < this.effects.Length; i++)
			{
				if (!CreatureActionExtensions.CanApply(this.effects[i], target.creature) || (this.effects[i].effect && !this.effects[i].effect.CanAffect(target.creature)))
				{
					actionTargetCheckInfo = ActionTargetCheckInfo.ActionHalf;
				}
			}
		}
		return actionTargetCheckInfo;
	}
}
