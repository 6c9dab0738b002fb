/*
 * Adds damageBonus to the owner's damage factor when it attacks the same creature as its previous
 * hit from range. OnDamageDealt remembers the target's creature after a hit that is not in
 * proximity and forgets it after a proximity hit. AffectDealtDamage applies the bonus only when
 * the current attack is also not in proximity.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class SightingShotFeature : CreatureFeature
{	
	public float damageBonus;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	class Effect : CreatureFeatureEffect<SightingShotFeature>
	{
		Creature _creatureLastTarget;
		
		public Effect (SightingShotFeature data) : base(data)
		{
		}
		
		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (!target || !_creatureLastTarget || ((action!=null)&&((action as ActionRanged).inProximity))) {
				return;
			}
			
			if(target.creature == _creatureLastTarget){
				// The bonus is additive: a factor of 1.0 with a bonus of 0.25 becomes 1.25.
				damage.damageFactor +=data.damageBonus.ToFix64();
			}
		}
		
		public override void OnDamageDealt (ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
		{
			if (!target || (action == null)) {
				return;
			}
			
			if ((action as ActionRanged).inProximity) {
				_creatureLastTarget = null;
			}
			else
				_creatureLastTarget = target.creature;
		}	
	}
}
