/*
 * Before each of the owner's turns, heals healValue hit points through the HitPointsOnly healing
 * mode. The heal is skipped while the stack is waiting or already at its effective maximum hit
 * points.
 */
using System.Collections;
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class RegenerationFeature : CreatureFeature
{
	public int healValue = 80;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{
		RegenerationFeature _feature;

		public Effect (RegenerationFeature feature)
		{
			_feature = feature;
			activateBeforeTurn = true;
		}

		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.MechanicsHighlighted;
			}
		}

		public override IEnumerator OnBeforeNewTurn (AnimationSequence animationSequence)
		{
			// Reads max hit points from the effective attributes, so bonuses from other effects
			// raise the threshold.
			if (!target.isWaiting && (target.hitPoints < target.GetEffectiveAttributes().maxHitPoints)) {
				target.TakeHealing (null, null, _feature.healValue, 
					CreatureStackHealing.HitPointsOnly, animationSequence);
			}
			return null;
		}
	}
}
