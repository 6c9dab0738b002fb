/*
 * Raises the owner's outgoing damage each time one of its hits leaves the target dead, up to
 * maxIncreases steps. OnDamageDealt counts such kills and plays the optional animation.
 * AffectDealtDamageValue then adds value × increases × deltaIncreaseFactor, rounded, to every
 * later damage value.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class GamblingFeature : CreatureFeature
{
	public AnimationBase animation;

	public float deltaIncreaseFactor = 0.1f;
	public int maxIncreases = 3;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect
	{
		int increases = 0;
		GamblingFeature _feature;

		public Effect (GamblingFeature feature)
		{
			_feature = feature;
		}
	
		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.MechanicsHighlighted;
			}
		}
		
		public override void OnDamageDealt (ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
		{
			base.OnDamageDealt (action, target, value, critical, animationSequence);

			// Checks the victim's state after the hit. The counter is never lowered here, so the
			// bonus lasts as long as the effect.
			if (target.isDead && (increases < _feature.maxIncreases)) {
				increases += 1;
				AnimationBase animation = AnimationBase.GetAnimation (_feature.animation);
				if(animation) {
					animationSequence.Play(animation, this.target, this.target.tile);
				}
			}
		}
			
		public override void AffectDealtDamageValue (ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
		{
			if (increases < 1) {
				return;
			}
			
			// Example: value 50, 2 increases and a factor of 0.1 give 50 × 2 × 0.1 = 10, so 60.
			// With maxIncreases 3 and a factor of 0.1, the bonus peaks at 30%.
			value += (int)Fix64.Round ((Fix64)value * (Fix64)increases * _feature.deltaIncreaseFactor.ToFix64 ());
		}

	}
}
