/*
 * Makes the owner reject incoming effects whose class name appears in one named list of the core
 * creature-immunity table. The list is chosen by immunityList. If the list name is unknown or the
 * class is not listed, the base check decides.
 */
using FixMath.NET;
using BravelandOnline;

public class ImmunityFeature : CreatureFeature {
	[ImmunitiesList]
	public string immunityList;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	class Effect : CreatureFeatureEffect {
		ImmunityFeature _feature;
		
		public Effect (ImmunityFeature feature) {
			_feature = feature;
		}
		
		public override ActionFilterTargetReason CheckIncomingEffect(CreatureStackEffectBuilder eff) 
		{
			var col = BravelandOnline.Core.Tables.CreatureImmunities;
			string[] list;
			if (col.TryGetValue(_feature.immunityList, out list))
				if (System.Array.IndexOf (list, eff.className) >= 0)
					return ActionFilterTargetReason.Immunity;
			return base.CheckIncomingEffect(eff);
		}
	}
}
