/*
 * Creature passive that multiplies the damage of a ranged, non-touch attack by factor when the
 * distance to the target is at most range.
 */
using BravelandOnline;
using RalteNex;

// Shots at a target no further than range deal factor times the damage.
public class DeadShootFeature : CreatureFeature
{
	public float factor = 1.5f;
	public int range = 3;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect<DeadShootFeature>
	{
		public Effect(DeadShootFeature data) : base(data)
		{
		}

		public override void AffectDealtDamage (ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			if (!target || !(action is ActionRanged) || action.isTouchAttack) {
				return;
			}
			// this.target is the shooter and target is the stack being hit. With range 3, a
			// distance of 3 gets 1.5 times the damage and a distance of 4 gets none.
			if (BattleScene.current.GetDistance (this.target.tile.index, target.tile.index) <= data.range) {
				damage.damageFactor *= data.factor.ToFix64();
			}
		}
	}
}
