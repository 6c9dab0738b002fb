/*
 * Creature passive: while the share of the stack's creatures still standing is above stackValue,
 * its damage factor is multiplied by one plus buffValue.
 */
using FixMath.NET;
using BravelandOnline;
using RalteNex;

// While more than stackValue of the stack's creatures stand, it deals buffValue more damage.
public class DamageFeature : CreatureFeature
{
	public float stackValue = 0.5f;
	public float buffValue = 0.2f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect<DamageFeature>
	{
		public Effect(DamageFeature data) : base(data)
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
			// For example, with startCount 10, six left gives 0.6, which beats 0.5, so damage is
			// multiplied by 1.2. Exactly five left gives 0.5, which is not above it, so there is
			// no buff.
			if ((target.count * 1.0f / target.startCount) > data.stackValue) {
				attributes.damageFactor *= Fix64.One + data.buffValue.ToFix64 ();
			}
		}

		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			target.SetAttributesDirty ();
		}
	}
}
