/*
 * After the normal damage and effects, has a dispelChance probability of stripping the target's
 * positive casted effects. dispelAnimation plays only when at least one effect was actually
 * removed.
 */
using UnityEngine;
using RalteNex;

public class ActionRangedHealer : ActionRanged
{
	public AnimationBase dispelAnimation;

	public float dispelChance = 0.5f;

	protected override void Apply(FieldTile target)
	{
		base.Apply(target);
		// Skipped for an empty or dead target, or when the random roll exceeds dispelChance.
		if (target == null || target.creature == null || target.creature.isDead || SingletonBehaviour<BattleScene>.current.random.value > this.dispelChance)
		{
			return;
		}
		bool flag = SingletonBehaviour<BattleScene>.current.RemoveEffects(target.creature, (CreatureStackEffect a) => a.GetIndication() == CreatureStackEffectIndication.Positive && a.type == CreatureStackEffectType.Casted);
		if (flag)
		{
			AnimationBase animation = AnimationBase.GetAnimation(this.dispelAnimation);
			if ((bool)animation)
			{
				this.animationSequence.Play(animation, this.owner, target);
			}
		}
	}
}
