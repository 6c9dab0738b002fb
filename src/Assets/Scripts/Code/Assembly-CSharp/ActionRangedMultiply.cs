/*
 * Ranged action whose damage per hit is split by shotCount at range. GetDamageInput builds the
 * preview factor from range accuracy and proximity. Apply uses the same factor and also divides it
 * by shotCount when not in proximity.
 */
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class ActionRangedMultiply : ActionRanged
{
	public int shotCount = 2;

	public override DamageInput GetDamageInput(FieldTile target)
	{
		// Halved beyond rangeAccurate and replaced by proximityDamageFactor inside proximity;
		// stays 1 when there is no damage or no creature.
		Fix64 one = Fix64.One;
		if (this.damage.maxValue > 0 && target && target.creature)
		{
			if (this.owner != null && this.rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(this.owner.tile.tileX, this.owner.tile.tileY, target.tileX, target.tileY, null);
				if (distance > this.rangeAccurate)
				{
					one = Fix64.One / (Fix64)2L;
				}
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
		if (this.damage.maxValue > 0)
		{
			Fix64 one = Fix64.One;
			if (this.owner != null && this.rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(this.owner.tile.tileX, this.owner.tile.tileY, this.targetTile.tileX, this.targetTile.tileY, null);
				if (distance > this.rangeAccurate)
				{
					one = Fix64.One / (Fix64)2L;
				}
			}
			// Proximity hits get the full proximityDamageFactor, while ranged hits are divided;
			// for example, shotCount 2 beyond rangeAccurate gives 1/2/2 = 0.25.
			if (this.inProximity)
			{
				one = Utilities.ToFix64(this.proximityDamageFactor);
			}
			else
			{
				one /= (Fix64)(long)this.shotCount;
			}
			creature.TakeActionDamage(this.owner, this, this.damage, one, this.animationSequence);
		}
		CreatureActionExtensions.Apply(targets, this.player, creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
	}
}
