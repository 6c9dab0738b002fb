/*
 * Melee that can strike an enemy only from one specific tile next to it: x + 1 when the target
 * looks left, x − 1 otherwise. Distance is 0 when the owner already stands there. Otherwise it is
 * the scene's path distance to that tile, or −1 when the tile is missing, not free for the owner,
 * or has no path. ActionMelee.MarkTarget treats −1 as unreachable.
 */
using RalteNex;

public class ActionMeleeBackstab : ActionMelee
{
    private IntVector2 _forward = new IntVector2(1, 0);
    private IntVector2 _back = new IntVector2(-1, 0);

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        CreatureStack creature = tile.creature;
        if (owner == null || creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null))
        {
            from = null;
            return -1;
        }
        FieldTile actTile = GetTileToAct(tile, creature.creature.isLookingLeft);
        if (owner.tile == actTile)
        {
            from = actTile;
            return 0;
        }
        if (actTile == null || !actTile.IsFreeForCreature(owner.creature))
        {
            from = null;
            return -1;
        }
        int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.index, actTile.index, owner);
        // int.MaxValue from GetDistance means no path and is reported as −1.
        if (distance == int.MaxValue)
        {
            distance = -1;
        }
        from = actTile;
        return distance;
    }

    private FieldTile GetTileToAct(FieldTile tile, bool forward)
    {
        FieldTile result = null;
        if (forward)
        {
            result = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tile.index + _forward);
        }
        else
        {
            result = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tile.index + _back);
        }
        return result;
    }
}
