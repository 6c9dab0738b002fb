/*
 * Adds one to the owner's noEnemyRetaliation counter on every attribute computation, so several
 * such effects add up in the same key.
 */
using BravelandOnline;

using LitJson;

public class NoEnemyRetaliationFeature : CreatureFeature
{
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect ();
	}
	
	class Effect : CreatureFeatureEffect
	{
		public override void Affect (CreatureAttributes attributes)
		{
			attributes.custom ["noEnemyRetaliation"] = attributes.custom.Int("noEnemyRetaliation") + 1;
		}
	}
}
