/*
 * Multiplies the owner's outgoing damage factor by a fixed 1.2 when the target's creature
 * profession is Mage.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class MagePunisherFeature : CreatureFeature
{	
	public float factor { get { return 1.2f; } private set { } }

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect<MagePunisherFeature>
	{	
		public Effect(MagePunisherFeature data) : base(data)
		{
			
		}

		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (!target) {
				return;
			}

			if(target.creature.metadata.profession==CreatureProfession.Mage)
			{
				// The effect is multiplicative, so it stacks with other factor changes. Example: a
				// factor already at 1.5 becomes 1.8.
				damage.damageFactor *= data.factor.ToFix64();
			}
		}
	}
}
