/// <summary>
/// Makes stacks of one creature type, on the enemy side by default, take extra percent damage.
/// Positive damage is scaled by (100 + value) / 100 in integer math, so 33 with value 10 becomes
/// 36. Zero or negative damage is untouched.
/// </summary>
public class CreatureDamageWeaknessItemEffect : ItemEffect {

    // Fields ------------------------------------------------------------------
    public PlayerSide side = PlayerSide.Enemy;

    [CreatureType]
    public string creatureType;
    public int value;

    // ItemEffect --------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }
	
    public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value) {
        if (value > 0) {
            value = value * (100 + this.value) / 100;
        }
    }

}
