/*
 * Ranged action whose damage falls off with distance. GetDamageInput and Apply compute the same
 * factor. It is full at close range, reduced by reduceFactor percent per tile from rangeReduce
 * onward, and replaced by proximityDamageFactor inside proximity.
 */
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class ActionRangedShotgun : ActionRanged
{
	/// <summary>
	/// First distance at which the falloff applies.
	/// </summary>
	public int rangeReduce = 3;

	/// <summary>
	/// Percent of the factor removed per tile from rangeReduce onward.
	/// </summary>
	public float reduceFactor = 10f;

	public override DamageInput GetDamageInput(FieldTile target)
	{
		Fix64 one = Fix64.One;
		int num = 0;
		if (this.owner != null && target != null && target.creature != null)
		{
			num = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, this.owner.tile.index, null);
		}
		if (this.damage.maxValue > 0 && target && target.creature)
		{
			if (this.owner != null && num >= this.rangeReduce)
			{
				// Example with the defaults: distance 5 gives 1 − (5 − 3 + 1) × 10/100 = 0.7, and
				// distance 2 stays at 1. At distance 12 the factor reaches zero.
				one -= ((Fix64)num - (Fix64)this.rangeReduce + Fix64.One) * (Utilities.ToFix64(this.reduceFactor) / (Fix64)100L);
			}
			if (this.inProximity)
			{
				one = Utilities.ToFix64(this.proximityDamageFactor);
			}
		}
		return this.damage.CreateDamageInput(one);
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
		{
			return;
		}
		ActionEffectApplyData[] targets = CreatureActionExtensions.PreAnimate(this.effects, creature, this.animationSequence);
		// Distance stays 0 without an owner, which keeps the full factor.
		int num = 0;
		if (this.owner != null)
		{
			num = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, this.owner.tile.index, null);
		}
		if (this.damage.maxValue > 0)
		{
			Fix64 one = Fix64.One;
			if (this.owner != null && num >= this.rangeReduce)
			{
				one -= ((Fix64)num - (Fix64)this.rangeReduce + Fix64.One) * (Utilities.ToFix64(this.reduceFactor) / (Fix64)100L);
			}
			if (this.inProximity)
			{
				one = Utilities.ToFix64(this.proximityDamageFactor);
			}
			creature.TakeActionDamage(this.owner, this, this.damage, one, this.animationSequence);
		}
		CreatureActionExtensions.Apply(targets, this.player, creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
	}
}
