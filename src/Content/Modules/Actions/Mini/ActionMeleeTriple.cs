/*
 * Melee attack that deals one third of normal damage per application and runs its effects only on
 * every third application, counted across this instance's lifetime.
 */
using UnityEngine;

using FixMath.NET;

public class ActionMeleeTriple: ActionMelee
{
	private const int EVERY_NTH = 3;

	// Code vars
	private int		_applyCount = 1;

	// Methods
	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (creature && !creature.isDead && damage.maxValue > 0)
			target.creature.TakeActionDamage(owner, this, damage, Fix64.One / (Fix64)3f, animationSequence);
		// _applyCount starts at 1, so the first two hits only count up; the third fires the
		// effects and resets the count.
		if (_applyCount % 3 == 0)
		{
			_applyCount = 1;
			if (effects != null && effects.Length > 0)
			{
				foreach (var effect in effects)
				{
					if (creature && !creature.isDead)
						effect.Apply(player, creature, owner != null ? owner.count : 1, animationSequence);
				}
			}
		}
		else
			_applyCount++;
	}
}
