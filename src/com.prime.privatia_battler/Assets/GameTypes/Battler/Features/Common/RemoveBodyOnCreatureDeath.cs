/*
 * On death, hides the creature, either animated or at once, removes its body from the tile and
 * returns no coroutine.
 */
using System.Collections;

public class RemoveBodyOnCreatureDeath : CreatureScript
{
    public bool animate;

    public override IEnumerator OnDeath(CreatureStack killer, BattlePlayerBase killerPlayer)
    {
        if (animate)
            stack.creature.MakeInvisible(true);
        else
            stack.creature.isVisible = false;

        stack.tile.RemoveDeadCreature(this.stack);
        return null;
    }
}
