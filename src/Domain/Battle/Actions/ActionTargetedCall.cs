/// <summary>
/// Adds an InstantCreatureActor to the battle's initiative line, built from the creature on the
/// target tile and the current stack; the action never retaliates and never provokes retaliation.
/// </summary>
public class ActionTargetedCall : TargetedCreatureAction
{
    public ActionTargetedCall()
    {
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    protected override void Apply(FieldTile target)
    {
        CreatureStack creature = this.targetTile.creature;
        if (creature == null)
            return;
        BattleScene.current.initiativeLine.Add(new InstantCreatureActor(creature, BattleScene.current.currentStack));
    }
}
