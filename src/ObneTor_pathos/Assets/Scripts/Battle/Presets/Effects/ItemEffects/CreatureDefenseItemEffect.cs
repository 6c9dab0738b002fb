/// <summary>
/// Adds a flat value to the physical defense, the magical defense or both, for stacks of one
/// creature type on one side, chosen by type. Both passes both checks, so value 3 gives +3 to each;
/// a type matching none of the three cases adds nothing.
/// </summary>
public class CreatureDefenseItemEffect : ItemEffect {

    // Fields ------------------------------------------------------------------
    public PlayerSide side;

    [CreatureType]
    public string creatureType;
    public int value;
    public CreatureDefenseItemEffectType type;

    // ItemEffect --------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        if (type == CreatureDefenseItemEffectType.Both || type == CreatureDefenseItemEffectType.Physical) {
            attributes.physicalDefense += value;
        }
        if (type == CreatureDefenseItemEffectType.Both || type == CreatureDefenseItemEffectType.Magical) {
            attributes.magicalDefense += value;
        }
    }
}
