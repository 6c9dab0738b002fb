/*
 * Creature passive that counts deaths of stacks other than its own, on either side, in increases
 * up to maxIncreases. It raises its damage factor by damageBonus for each counted death.
 */
using FixMath.NET;
using BravelandOnline;
using RalteNex;

// Each stack that dies on the field adds damageBonus to the archdemon's damage, at most maxIncreases times.
public class DamageFeatureArchdemon : CreatureFeature
{
	public float damageBonus = 0.1f;
	public int maxIncreases = 5;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect<DamageFeatureArchdemon>
	{
		int increases = 0;

		public Effect(DamageFeatureArchdemon data) : base(data)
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
			// For example, three counted deaths at 0.1 give a factor of 1.3. With the cap of 5, it
			// stops at 1.5.
			attributes.damageFactor *= Fix64.One + (Fix64)increases * data.damageBonus.ToFix64 ();
		}

		public override void OnGlobalDeath (CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
		{
			if (victim != target && increases < data.maxIncreases) {
				increases++;
				target.SetAttributesDirty ();
			}
		}
	}
}
