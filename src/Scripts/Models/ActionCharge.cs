/*
 * Lets a stack charge itself. Apply adds a positive mechanics effect built by this class to the
 * stack on targetTile and stores it in chargedAction.charge, and IsAvailable stays false while
 * that charge is set. CanAffect admits only the owner, and the action acts from the owner's tile
 * at distance 0 with no retaliation either way.
 */
using FixMath.NET;
using RalteNex;

public class ActionCharge : LegacyCreatureAction, ICreatureStackEffectBuilder
{
	public ActionRangedCharged chargedAction;
	public CreatureStackEffectVisual visualization;

	/// <summary>
	/// The effect has no id, is always active, counts as a positive mechanics effect and shows the
	/// configured visual.
	/// </summary>
	private class Effect : CreatureStackEffect
	{
		public CreatureStackEffectVisual visual;

		public override string id
		{
			get
			{
				return null;
			}
		}

		public override bool isActive
		{
			get
			{
				return true;
			}
		}

		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.Mechanics;
			}
		}

		public override CreatureStackEffectIndication GetIndication()
		{
			return CreatureStackEffectIndication.Positive;
		}

		public override CreatureStackEffectVisual GetVisualization()
		{
			return visual;
		}
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack targetStack = targetTile.creature;

		if (targetStack == null)
		{
			return;
		}

		// The value returned by AddEffect is what blocks recharging through IsAvailable.
		chargedAction.charge = SingletonBehaviour<BattleScene>.current.AddEffect(this, player, targetStack, owner.count, animationSequence);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		from = owner != null ? owner.tile : null;

		return 0;
	}

	public override bool IsAvailable()
	{
		return chargedAction.charge == null && base.IsAvailable();
	}

	public CreatureStackEffect CreateEffect()
	{
		// Each call makes a new effect carrying the visual set on the action.
		return new Effect()
		{
			visual = visualization
		};
	}

	public CreatureStackEffectCookie CreateEffectCookie()
	{
		// No cookie is created for this effect.
		return null;
	}

	public bool CanAffect(CreatureStack target)
	{
		return target == owner;
	}
}
