/*
 * Attaches an effect that keeps a reference to its feature. Every incoming-effect check is passed
 * straight to the base implementation.
 */
using FixMath.NET;
using BravelandOnline;

public class InitiativeFeatureDragon : CreatureFeature
{
	public int minLevel;
	public int maxLevel;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	class Effect : CreatureFeatureEffect
	{
		InitiativeFeatureDragon _feature;
		
		public Effect (InitiativeFeatureDragon feature)
		{
			_feature = feature;
		}
		
		public override ActionFilterTargetReason CheckIncomingEffect (CreatureStackEffectBuilder eff)
		{
			return base.CheckIncomingEffect (eff);
		}
	}
	
}
