/*
 * Accepts a tile that is free for placeableType only when a creature of this targeting's player
 * stands within proximity hex steps of it. The check is a bounded breadth-first search on a
 * utility map borrowed from the battle scene, and the map is released before returning.
 */
using System;
using UnityEngine;
using RalteNex;

public class ActionTargetingProximity : ActionTargetingBase
{
    public Placeable placeableType;
    public int proximity = 1;

    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        if (!player  || !target.IsFreeFor(placeableType))
            return ActionTargetCheckInfo.None;

        var ret = ActionTargetCheckInfo.None;

        var utilMap = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();

        var pos = target.index;

        utilMap.map[pos.x, pos.y].marked = true;
        // Each tile's value is the step budget it has left. A neighbour gets one less and is
        // expanded only while its value stays positive. With proximity 1, only the six adjacent
        // tiles are inspected; with 0, none are, so the result is None.
        utilMap.map[pos.x, pos.y].value = proximity;
        if (proximity > 0)
            utilMap.queue.Enqueue(pos);

        while (utilMap.queue.Count > 0)
        {
            pos = utilMap.queue.Dequeue();

            for (int i = 0; i < 6; ++i)
            {
                var npos = pos + Utilities.Directions[i];

                var t = target.field.GetTileAtIndex(npos);
                if (!t || utilMap.map[npos.x, npos.y].marked)
                    continue;

                if (t.creature != null && t.creature.player == player)
                {
                    ret = ActionTargetCheckInfo.Action;
                    break;
                }

                utilMap.map[npos.x, npos.y].value = utilMap.map[pos.x, pos.y].value - 1;
                utilMap.map[npos.x, npos.y].marked = true;

                if (utilMap.map[npos.x, npos.y].value > 0)
                    utilMap.queue.Enqueue(npos);
            }

            if (ret == ActionTargetCheckInfo.Action)
                break;
        }

        SingletonBehaviour<BattleScene>.current.ReleaseUtilityMap(utilMap);

        return ret;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        from = owner != null ? owner.tile : null;
        return 0;
    }
}
