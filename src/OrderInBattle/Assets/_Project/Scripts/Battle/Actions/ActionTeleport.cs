/*
 * Moves the owner stack straight onto the target tile when it is free, then runs that tile's
 * actions. The action is unavailable at zero effective speed, and never retaliates or provokes
 * retaliation.
 */
using UnityEngine;


public class ActionTeleport : TargetedCreatureAction
{
	protected override void Apply(FieldTile target)
	{
		if (!target.IsFreeForCreature(owner.creature))
			return;
		
		owner.SetPosition(target.transform.position);
		target.AttachStack(owner);
		BattleScene.current.AnimateTileActions(owner, animationSequence);
	}

	public override bool IsAvailable()
	{
		if (!base.IsAvailable())
			return false;
		
		if (owner != null)
		{
			if (owner.GetEffectiveAttributes().effectiveSpeed == 0)
				return false;
		}
		return true;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
}
