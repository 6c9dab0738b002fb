/*
 * Boosts the owner's default attack when it is a melee attack or a ranged attack flagged
 * inProximity. Other actions are ignored. UpdateState runs first, so the ranged action's proximity
 * flag is current when it is read.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class ProximityDamageFeature : CreatureFeature
{
	public float factor = 0.3f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{
		ProximityDamageFeature _feature;
		
		public Effect (ProximityDamageFeature feature)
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
		
		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			// Returns for a missing action, a missing default action, or any action other than the
			// owner's default.
			if ((action == null) || (this.target.creature.defaultAction == null) || (action != this.target.creature.defaultAction)) {
				return;
			}
			
			action.UpdateState();

			if (action is ActionMelee) {
				// A factor of 0.3 multiplies the damage factor by 1.3. The two checks are
				// independent, and an action matching both would be multiplied twice.
				damage.damageFactor *= FixMath.NET.Fix64.One + this._feature.factor.ToFix64 ();
			}
			
			ActionRanged actionRanged = action as ActionRanged;
			if ((actionRanged != null) && actionRanged.inProximity) {
				damage.damageFactor *= FixMath.NET.Fix64.One + this._feature.factor.ToFix64 ();
			}
		}
	}	
}
