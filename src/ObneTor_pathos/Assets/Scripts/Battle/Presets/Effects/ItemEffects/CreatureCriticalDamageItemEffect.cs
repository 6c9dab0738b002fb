/*
 * Adds a percentage bonus to critical hits dealt by stacks of one creature type on one side.
 */
using FixMath.NET;

public class CreatureCriticalDamageItemEffect : ItemEffect {

    // Fields ------------------------------------------------------------------
    public PlayerSide side;
    [CreatureType]
    public string creatureType;
    public int value;

    // ItemEffect --------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void AffectDealtDamageValue(ActionBase action, CreatureStack target,
        bool critical, ref int value) {

        if (critical) {
            // Non-critical hits pass unchanged; a critical 40 with value 25 gains Round(10) and
            // becomes 50.
            value += (int)Fix64.Round((Fix64)value * ((Fix64)this.value / 100));
        }
    }
}
