/*
 * Creature passive that multiplies the damage it deals by factor when the target's class name is
 * listed in the "animals" creature group of the core tables.
 */
using BravelandOnline;
using RalteNex;

public class BeastsPunisherFeature : CreatureFeature
{
	public float factor = 1.2f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect<BeastsPunisherFeature>
	{
		public Effect(BeastsPunisherFeature data) : base(data)
		{
		}

		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (target && BravelandOnline.Core.Tables.CreatureGroups ["animals"].Contains (target.creature.metadata.className)) {
				damage.damageFactor *= data.factor.ToFix64();
			}
		}
	}
}
