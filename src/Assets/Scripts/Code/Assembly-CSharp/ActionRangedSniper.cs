/*
 * Rewards hitting the same creature twice in a row. Each damaging hit records the target's
 * creature, and a hit on the recorded one adds damageBonus to the damage factor.
 */
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class ActionRangedSniper : ActionRanged
{
	private Creature creatureLastTarget;

	public float damageBonus;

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
			// Compared by creature, not by stack; for example, damageBonus 0.5 gives a factor of
			// 1.5. Hitting a different target overwrites the record and ends the streak.
			if (this.creatureLastTarget != null && target.creature.creature == this.creatureLastTarget)
			{
				one += Utilities.ToFix64(this.damageBonus);
			}
			this.creatureLastTarget = target.creature.creature;
			creature.TakeActionDamage(this.owner, this, this.damage, one, this.animationSequence);
		}
		CreatureActionExtensions.Apply(targets, this.player, creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
	}
}
