/*
 * Creature passive that bases its damage factor on the number of living allied Demons-faction
 * stacks other than itself. It marks its attributes dirty after every death so that count is taken
 * again.
 */
using FixMath.NET;
using BravelandOnline;
using RalteNex;

// Each other living demon stack on its side adds damageBonus to the stack's damage, up to maxDamageBonus.
public class DamageFeatureDemons : CreatureFeature
{
	public float damageBonus = 0.05f;
	public float maxDamageBonus = 0.25f;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect<DamageFeatureDemons>
	{
		public Effect(DamageFeatureDemons data) : base(data)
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
			BattleScene battle = BattleScene.current;
			int demons = 0;
			foreach (var creature in battle.aliveCreatures) {
				if (creature != target && creature.creature.metadata.faction == CreatureFaction.Demons && battle.IsAlly (null, target.player, creature)) {
					demons++;
				}
			}
			// For example, three such allies give 0.15 and a factor of 1.15. Seven give 0.35,
			// which is capped at 0.25 for a factor of 1.25.
			Fix64 bonus = Fix64.Min ((Fix64)demons * data.damageBonus.ToFix64 (), data.maxDamageBonus.ToFix64 ());
			attributes.damageFactor *= Fix64.One + bonus;
		}

		public override void OnGlobalDeath (CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
		{
			target.SetAttributesDirty ();
		}
	}
}
