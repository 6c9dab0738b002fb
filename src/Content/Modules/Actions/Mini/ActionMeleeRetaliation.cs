/*
 * Melee attack that, on top of the base rules, provokes retaliation only from stacks of at least
 * minRetaliationLevel.
 */
using UnityEngine;

public class ActionMeleeRetaliation: ActionMelee
{
	public int minRetaliationLevel;

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return base.CanProvokeRetaliation(retaliator) &&
			retaliator.creature.metadata.level >= minRetaliationLevel;
	}
}
