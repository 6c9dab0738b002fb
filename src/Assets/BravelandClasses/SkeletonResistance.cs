/*
 * Reduces physical damage from ranged attacks whose source is not adjacent, scaling it by
 * damageFactor but never below 1. Zero damage and attacks without a source are left untouched.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class SkeletonResistanceFeature : CreatureFeature
{
	public float damageFactor = 0.67f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{
		SkeletonResistanceFeature _feature;

		public Effect (SkeletonResistanceFeature feature)
		{
			_feature = feature;
		}

		public override void AffectTakenDamageValue (CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref int value)
		{
			if((value==0) || !source) {
				return;
			}

			bool flag = false;
			// Adjacent means that the source tile index plus one of the direction offsets equals
			// the owner's tile index.
			for (int i = 0; i < Utilities.Directions.Length; i++) 
			{
				if(source.tile.index + Utilities.Directions[i] == target.tile.index)
				{
					flag = true;
				}
			}
			
			if (action && (action is ActionRanged) && (type==ActionDamageType.Physical) && !flag) {
				// Example: 10 damage × 0.67 = 6.7, which rounds to 7. One damage gives 0.67, which
				// rounds to 1, and the minimum of 1 keeps it there.
				value = Mathf.Max(1,(int)Fix64.Round(_feature.damageFactor.ToFix64() * (Fix64)value));
			}
		}
	}
}
