/*
 * Adds one to the owner's soaring counter on each attribute computation, so several sources add up
 * in that key.
 */
using BravelandOnline;

using LitJson;

public class SoaringFeature : CreatureFeature
{
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect ();
	}
	
	class Effect : CreatureFeatureEffect
	{
		public override void Affect (CreatureAttributes attributes)
		{
			attributes.custom ["soaring"] = attributes.custom.Int("soaring") + 1;
		}
	}
}
