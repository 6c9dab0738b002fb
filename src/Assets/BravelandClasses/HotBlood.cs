/*
 * Raises the owner's outgoing damage each time it takes damage, up to maxIncreases steps.
 * OnDamageTaken counts every hit received, whatever its source, and plays the optional animation.
 * AffectDealtDamageValue adds value × increases × deltaIncreaseFactor, rounded, to the damage the
 * owner deals.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class HotBloodFeature : CreatureFeature
{
	public AnimationBase animation;

	public float deltaIncreaseFactor = 0.25f;
	public int maxIncreases = 5;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect
	{
		int increases = 0;
		HotBloodFeature _feature;

		public Effect (HotBloodFeature feature)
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
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			base.OnDamageTaken (source, action, value, critical, animationSequence);

			// Any damage taken counts, including retaliation. Once the cap is reached, further
			// hits neither count nor animate.
			if (increases < this._feature.maxIncreases) {
				increases += 1;
				AnimationBase animation = AnimationBase.GetAnimation (this._feature.animation);
				if(animation)
				{
					animationSequence.Play(animation, this.target, this.target.tile);
				}
			}
		}
	
		public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
		{
			if (increases < 1) {
				return;
			}
			
			// Example: value 40, 5 increases and a factor of 0.25 give 40 × 5 × 0.25 = 50, so 90.
			// At the default cap, the owner deals more than double damage.
			value += (int)Fix64.Round ((Fix64)value * (Fix64)increases * _feature.deltaIncreaseFactor.ToFix64 ());
		}

	}
}
