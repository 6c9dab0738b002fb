/*
 * Adds one to the owner's cantMove counter on each attribute computation. Evasion reads that key
 * as a boolean to decide whether to skip.
 */
using FixMath.NET;
using BravelandOnline;

using LitJson;

public class ImmovableFeature : CreatureFeature
{	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect ();
	}
	
	class Effect : CreatureFeatureEffect
	{
		public override void Affect (CreatureAttributes attributes)
		{
			attributes.custom ["cantMove"] = attributes.custom.Int("cantMove") + 1;
		}
	}
}
