/*
 * Raises the owner's damage by damageFactor against targets whose creature level equals the
 * feature's level, which is fixed at 1. All other targets are left unchanged.
 */
using FixMath.NET;
using BravelandOnline;
using RalteNex;

public class OffenseWeakEnemiesFeature : CreatureFeature
{
	public int level { get { return 1; } private set { } }
	public float damageFactor = 0.2f;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{
		OffenseWeakEnemiesFeature _feature;

		public Effect (OffenseWeakEnemiesFeature feature)
		{
			_feature = feature;
		}

		public override void AffectDealtDamageValue (ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
		{
			if (!target) {
				return;
			}

			if(target.creature.metadata.level==_feature.level) {
				// Example: value 45 and a factor of 0.2 give 45 × 1.2 = 54. The result is rounded
				// in fixed point.
				value = (int)Fix64.Round ((Fix64)value*(Fix64.One + _feature.damageFactor.ToFix64 ()));
			}
		}
	}
}
