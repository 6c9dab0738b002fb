/*
 * Adds one to the owner's noFear counter on each attribute computation, so multiple sources
 * accumulate in that key.
 */
using FixMath.NET;
using BravelandOnline;

using LitJson;

public class NoFearFeature : CreatureFeature
{
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect ();
	}
	
	class Effect : CreatureFeatureEffect
	{
		public override void Affect (CreatureAttributes attributes)
		{
			attributes.custom ["noFear"] = attributes.custom.Int("noFear") + 1;
		}
	}
}
