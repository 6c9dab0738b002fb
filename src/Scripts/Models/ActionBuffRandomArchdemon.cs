/*
 * Narrows the random buff to enemy stacks, other than the owner, to which at least one effect can
 * be applied, and makes availability depend on such a stack existing. Apply deals damage at most
 * once, and only if some effect can apply to the target, then runs every effect on it. When
 * nothing qualifies and the cooldown is over, the action reports a description that falls back to
 * a localized no-target message.
 */
using FixMath.NET;
using RalteNex;

public class ActionBuffRandomArchdemon : ActionBuffRandom
{
	protected override bool AppliesTo(CreatureStack c)
	{
		bool res = base.AppliesTo(c);

		if (!res)
		{
			return false;
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (ActionEffect effect in effects)
			{
				if (owner != c && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, c) && effect.CanApply(c))
				{
					return true;
				}
			}
		}

		return false;
	}

	protected override void Apply(FieldTile target)
	{
		if (target == null || target.creature == null)
		{
			return;
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (ActionEffect effect in effects)
			{
				// The first effect that can apply triggers the damage and ends the search, so
				// damage is dealt at most once even when several effects apply.
				if (effect.CanApply(target.creature))
				{
					if (damage.maxValue > 0)
					{
						target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
					}

					break;
				}
			}
		}

		// The creature is read again after the damage step, and the effects run only if it is
		// still present.
		if (target.creature != null && effects != null && effects.Length > 0)
		{
			foreach (ActionEffect effect in effects)
			{
				effect.Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}

	/// <summary>
	/// Tests every effect against every living stack with the same owner and enemy checks as
	/// AppliesTo, stopping at the first match.
	/// </summary>
	private bool HasPossibleTargets()
	{
		if (effects != null && effects.Length > 0)
		{
			foreach (ActionEffect effect in effects)
			{
				foreach (CreatureStack cs in SingletonBehaviour<BattleScene>.current.aliveCreatures)
				{
					if (owner != cs && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, cs) && effect.CanApply(cs))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public override string GetAvailabilityDescription()
	{
		// A base description takes priority; the no-target message is used only when the base
		// returns null.
		return base.GetAvailabilityDescription() ?? Localization.GetMessage("ActionBuffRandomArchdemon.NoTarget");
	}

	public override bool IsAvailable()
	{
		return base.IsAvailable() && HasPossibleTargets();
	}

	public override bool HasAvailabilityDescription()
	{
		// The no-target case counts only once the cooldown has reached zero; otherwise the base
		// decides.
		return (cooldownTurnsLeft == 0 && !HasPossibleTargets()) || base.HasAvailabilityDescription();
	}
}
