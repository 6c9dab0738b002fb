/*
 * True only when a target exists, has a creature, and that creature is a shooter.
 */
using UnityEngine;

public class TargetIsShooterConditionalAnimation : ConditionalAnimation
{
	protected override bool ResolveCondition ()
	{
		return target && target.creature && target.creature.creature.isShooter;
	}
}
