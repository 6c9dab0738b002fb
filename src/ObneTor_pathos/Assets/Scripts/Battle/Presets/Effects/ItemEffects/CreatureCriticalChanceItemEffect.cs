/*
 * Scales the critical chance of damage dealt by stacks of one creature type on one side.
 */
using FixMath.NET;
using RalteNex;

public class CreatureCriticalChanceItemEffect : ItemEffect {

    // Fields ------------------------------------------------------------------
    public PlayerSide side;

    [CreatureType]
    public string creatureType;
    public float factor = 2;


    // ItemEffect --------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        // Applies only where the side and the creature class name both match.
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) {
        // criticalPercent is multiplied and rounded: 10 with factor 1.5 becomes 15.
        damage.criticalPercent = (int)Fix64.Round((Fix64)damage.criticalPercent * Utilities.ToFix64(factor));
    }
}
