/*
 * Multiplies the owner's damage factor by factor when the target's class name is listed in the
 * "stoned" creature group. Targets outside the group are not affected.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;
using System.Collections.Generic;

public class StonePunisherFeature : CreatureFeature
{	
	public float factor = 1.5f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect<StonePunisherFeature>
	{	
		public Effect(StonePunisherFeature data) : base(data)
		{
			
		}

		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (!target) {
				return;
			}
			
			
			// The group list is fetched from the core tables on every damage calculation.
			List<string> list = BravelandOnline.Core.Tables.CreatureGroups ["stoned"];
			for(int i=0;i<list.Count;i++)
			{
				string a = (string)list[i];
				
				if (target.creature.metadata.className == a)
				{
					damage.damageFactor *= data.factor.ToFix64();
					// Stopping here applies the multiplier at most once, even if the class is
					// listed twice.
					break;
				}
			}
		}
	}
}
