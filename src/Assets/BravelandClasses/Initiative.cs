/*
 * Grants +2 initiative while the stack keeps more than stackValue of its starting count. Affect
 * applies the bonus when attributes are computed. OnDamageTaken marks attributes dirty, so losses
 * recompute the ratio.
 */
using FixMath.NET;
using BravelandOnline;

public class InitiativeFeature : CreatureFeature
{
	public float stackValue = 0.5f;
	
	public int initiative { get { return 2; } private set { } }
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	public override void OnNewTurn ()
	{
	}
	
	class Effect : CreatureFeatureEffect<InitiativeFeature>
	{
		public Effect(InitiativeFeature data) : base(data)
		{
			
		}
		
		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.MechanicsHighlighted;
			}
		}
		
		public override void Affect (CreatureAttributes attributes)
		{
			base.Affect (attributes);
			// The multiplication by 1.0f forces float division. Example with startCount 10: count
			// 5 gives 0.5, which is not above 0.5, so no bonus; count 6 gives 0.6 and earns +2.
			if ((target.count * 1.0f / target.startCount) > data.stackValue) {
				attributes.initiative += data.initiative;
			}
		}
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			target.SetAttributesDirty ();
		}
		
	}
}
