/*
 * Runs an action when its creature dies, aimed at either the dead creature's own tile or the
 * killer's tile. It can hide and remove the body either before the action runs or after the
 * action's coroutine finishes. Configure binds the action to the stack. OnDeath returns the
 * action's logic as an enumerator, or null when nothing happens.
 */
using System.Collections;
using RalteNex;

public class ActionOnCreatureDeath : CreatureScript
{
    public ActionBase action;
    public ActionOnCreatureDeathTarget target;
    public bool removeBody;
    public bool removeWaitForAction;

    public override void Configure(CreatureStack stack)
    {
        base.Configure(stack);
        action.SetOwner(stack);
    }

    public override IEnumerator OnDeath(CreatureStack killer, BattlePlayerBase killerPlayer)
    {
        action.UpdateState();
        // Phantom stacks and unavailable actions trigger nothing.
        if (!action.IsAvailable() || stack.isPhantom)
            return null;

        FieldTile tile = null;
        if (target == ActionOnCreatureDeathTarget.Self)
            tile = stack.tile;
        else if (killer != null)
            tile = killer.tile;

        // When targeting the killer and there is no killer, tile stays null and is passed to
        // CanTarget as null.
        if (!action.CanTarget(tile, false))
            return null;

        if (removeBody && !removeWaitForAction)
        {
            stack.creature.isVisible = false;
            stack.tile.RemoveDeadCreature(stack);
            stack.creature.SetZ(SingletonBehaviour<BattleScene>.current.field.GetZForY(creature.transform.position.y), false);
        }

        // Consume is reached only after every check has passed.
        action.Consume();

        if (removeBody && removeWaitForAction)
            return RemoveBodyWrapper(action.Logic(tile));

        return action.Logic(tile);
    }
    IEnumerator RemoveBodyWrapper(IEnumerator enumerator)
    {
        // Forwards every step of the action's coroutine and removes the body only after the last
        // step.
        while (enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }

        stack.creature.isVisible = false;
        stack.tile.RemoveDeadCreature(stack);
        stack.creature.SetZ(SingletonBehaviour<BattleScene>.current.field.GetZForY(creature.transform.position.y), false);
    }
}
