/*
 * Loot that plays defaultAnimation on the activator when no effect's Apply returned non-null, for
 * example when there are no effects or the activator died before the first one.
 */
using UnityEngine;

public class LootDefaultAnimation : Loot
{
	public AnimationBase defaultAnimation;


	protected override void ApplyEffects(AnimationSequence animationSequence, CreatureStack activator)
	{
		bool isActionRunned = false;

		if (effects != null)
		{
			for (int i = 0; i < effects.Length; ++i)
			{
				if (activator.isDead)
				{
					break;
				}

				// Keeps true once any effect's Apply returns non-null.
				isActionRunned |= effects[i].Apply(null, activator, 1, animationSequence) != null;
			}
		}

		if (!isActionRunned && defaultAnimation)
		{
			var ani = AnimationBase.GetAnimation(defaultAnimation);
			animationSequence.Play(ani, activator, activator.tile);
		}
	}
}
