/// <summary>
/// Spawns like ActionTargetedSpawn, then turns the new stack to face the way its player looks and
/// hides the top dead stack's visuals on the target tile.
/// </summary>
public class ActionTargetedRaise : ActionTargetedSpawn
{
    public ActionTargetedRaise()
    {
    }

    protected override void OnSuccess(FieldTile target)
    {
        this._stack.creature.Look(this.owner.player.lookLeft);

        CreatureStack deadCreatureStack = target.GetTopDeadCreature();
        if (deadCreatureStack)
        {
            deadCreatureStack.creature.MakeInvisible(true);
        }
    }
}
