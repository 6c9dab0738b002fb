/*
 * A buff that also deals damage; with allowMultipleApply it splits the two over successive Apply
 * calls in an order set by effectFirst.
 */
using UnityEngine;
using FixMath.NET;

public class ActionBuffAndDamage : ActionBuff
{
	public bool effectFirst;

	private int _order;

	protected override void StartAction(FieldTile target)
	{
		_order = 0;
		base.StartAction(target);
	}

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		// _order counts Apply calls since StartAction, and without multiple apply both parts run
		// in one call. Otherwise, with effectFirst false, call 0 deals damage and later calls add
		// effects; with effectFirst true, call 0 adds effects and later calls deal damage.
		if (!allowMultipleApply || (!effectFirst && _order == 0) || (effectFirst && _order > 0))
		{
			if (damage.maxValue > 0)
			{
				creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
			}
		}
		if (!allowMultipleApply || (!effectFirst && _order > 0) || (effectFirst && _order == 0))
		{
			battleScene.AddEffect(effect, player, creature, owner.count, animationSequence);
			effect2.Apply(player, creature, owner.count, animationSequence);
		}
		_order++;
	}
}
