/*
 * Sets a fixed defense-piercing value on the owner's default attack. For every outgoing damage
 * calculation, the effect checks whether the action is the owner's own default action. Only then
 * does it copy the feature's pierce value into the damage input, converted to fixed point.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class DefensePiercingFeature : CreatureFeature
{
	/// <summary>
	/// Fraction copied into DamageInput.defensePiercing. It replaces any earlier value rather than
	/// adding to it.
	/// </summary>
	public float pierce = 0.5f;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect () { builder = this };
	}
		
	class Effect : CreatureFeatureEffect
	{
		public DefensePiercingFeature builder;
		
		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if ((target != null) && (this.target.creature.defaultAction == action)) {
				damage.defensePiercing = builder.pierce.ToFix64 ();
			}
		}
	}	
}
