/// <summary>
/// Adds a flat value to the initiative of stacks whose side and creature class name match the
/// configured ones; a negative value lowers initiative.
/// </summary>
public class CreatureInitiativeItemEffect : ItemEffect {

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
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {

        attributes.initiative += value;
    }
}
