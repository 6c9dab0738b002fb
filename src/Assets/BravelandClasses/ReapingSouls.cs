/*
 * When a hit from the owner leaves the target dead, heals the owner by the damage value ×
 * healFactor, using the Resurrect healing mode.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class ReapingSoulsFeature : CreatureFeature
{
	public float healFactor = 2f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{		
		ReapingSoulsFeature _feature;
		
		public Effect (ReapingSoulsFeature feature)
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
			if (!target || !action) {
				return;
			}
		
			if (target.isDead) {
				// Example: a killing hit of 30 with healFactor 2 heals 60. The amount is rounded
				// in fixed point.
				this.target.TakeHealing (null, null, (int)Fix64.Round ((Fix64)value * _feature.healFactor.ToFix64 ()), 
					CreatureStackHealing.Resurrect, animationSequence);
			}
		}		
	}
}
