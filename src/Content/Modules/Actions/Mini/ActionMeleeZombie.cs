/*
 * Melee attack that first plays immunityAnimation when the target's current effects report
 * immunity to this action's first effect, then deals damage and applies effects as usual.
 */
using UnityEngine;

using FixMath.NET;

public class ActionMeleeZombie: ActionMelee
{
	// Inspector vars
	public AnimationBase	immunityAnimation;

	// Methods

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (creature && !creature.isDead && HasImmunity(creature))
			animationSequence.Play(immunityAnimation, creature, creature.tile);
		if (creature && !creature.isDead && damage.maxValue > 0)
			target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);

		if (effects != null && effects.Length > 0)
		{
			foreach (var effect in effects)
			{
				if (creature && !creature.isDead)
					effect.Apply(player, creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}

	bool HasImmunity(CreatureStack c)
	{
		if (c.hasEffects)
		{
			if (effects != null && effects.Length>0)
			{
				foreach (var effect in c.effects)
				{
					// Only effects[0] is tested, and any one target effect that returns Immunity
					// is enough.
					var result = effect.CheckIncomingEffect(effects[0].effect);
					if (result == ActionFilterTargetReason.Immunity)
						return true;
				}
			}
		}
		return false;
	}
}
