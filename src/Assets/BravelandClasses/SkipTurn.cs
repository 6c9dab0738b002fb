/*
 * Adds one to the owner's skipTurn counter on each attribute computation. Evasion reads this key
 * to skip evading.
 */
using BravelandOnline;

using LitJson;

public class SkipTurnFeature : CreatureFeature
{
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect ();
	}
	
	class Effect : CreatureFeatureEffect
	{
		public override void Affect (CreatureAttributes attributes)
		{
			attributes.custom ["skipTurn"] = attributes.custom.Int("skipTurn") + 1;
		}
	}
}
