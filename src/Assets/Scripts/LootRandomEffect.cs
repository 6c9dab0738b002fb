/*
 * Loot that applies exactly one effect, picked with successPercent as weights. For example,
 * weights 20, 30 and 50 give a total of 100; a draw of 35 passes 20 and stops at 50, choosing
 * index 1.
 */
using UnityEngine;
using RalteNex;

public class LootRandomEffect : Loot
{
	protected override void ApplyEffects(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (effects == null || effects.Length == 0)
		{
			return;
		}

		int probabilityMax = 0;
		for (int i = 0; i < effects.Length; ++i)
		{
			probabilityMax += effects[i].successPercent;
		}

		float random = SingletonBehaviour<BattleScene>.current.random.Range(0, probabilityMax);

		probabilityMax = 0;
		int index = 0;
		for (int i = 0; i < effects.Length; ++i)
		{
			index = i;

			probabilityMax += effects[i].successPercent;
			// A draw that equals a boundary picks the lower entry; if all weights are 0, the draw
			// falls in 0..0 and index 0 is chosen.
			if (random <= probabilityMax)
			{
				break;
			}
		}

		if (index < effects.Length)
		{
			effects[index].Apply(null, activator, 1, animationSequence);
		}
	}
}
