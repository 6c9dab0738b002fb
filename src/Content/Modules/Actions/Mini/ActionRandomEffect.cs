/*
 * Targeted action that rolls one entry of items, weighted by successPercent, and applies it
 * unconditionally. It neither retaliates nor provokes retaliation, and it reports zero average
 * damage. Logic rolls, starts the action, waits for the configured animation event, applies, waits
 * for the animation to end, then finishes.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;

using FixMath.NET;
using RalteNex;

public class ActionRandomEffect: TargetedCreatureAction
{
	public ActionEffect[]	items;

	protected int			_currentItem;

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public override IEnumerator Logic(FieldTile target)
	{
		int probabilitySum = 0;
		for (int i = 0; i < items.Length; i++)
			probabilitySum += items[i].successPercent;
		// Weighted pick: successPercent 20, 30 and 50 sum to 100, and a roll of 35 passes 20 and
		// stops at running sum 50, which chooses index 1.
		float random = SingletonBehaviour<BattleScene>.current.random.Range(0, probabilitySum);
		probabilitySum = 0;
		_currentItem = 0;
		for (int i = 0; i < items.Length; i++)
		{
			_currentItem = i;
			probabilitySum += items[i].successPercent;
			if (random <= probabilitySum)
				break;
		}

		StartAction(target);
		PreAnimate(target);
		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			if (!string.IsNullOrEmpty(actionAnimationEvent))
			{
				// Wait until the animation signals about damage infliction
				do
				{
					if (animationSequence.ScanEvents())
					{
						bool found = false;
						// Scanning stops at the configured event, so TryApply fires at the hit
						// moment. If the animation finishes without that event, the loop ends and
						// the effect is applied anyway.
						for (int i = animationSequence.currentEvents.Count - 1;
							i >= 0; i--)
						{
							if (animationSequence.currentEvents[i] == actionAnimationEvent)
							{
								found = true;
								break;
							}
						}

						if (found)
							break;
					}

					yield return null;
				}
				while (!animationSequence.CheckFinished());
			}
		}

		TryApply(targetTile);
		while (!animationSequence.CheckFinished())
		{
			yield return null;
		}
		FinishAction();
	}

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
			return;
		// With empty items the sum is 0 and _currentItem stays 0, and this guard then skips
		// applying.
		if (_currentItem >= items.Length)
			return;

		items[_currentItem].ApplyUnconditionally(player, creature, owner.count, animationSequence);
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		return Fix64.Zero;
	}
}
