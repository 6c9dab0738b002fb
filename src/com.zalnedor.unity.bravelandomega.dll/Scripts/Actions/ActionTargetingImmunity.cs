/*
 * Restricts buff targeting to creatures listed in the "skeletons" creature group, so empty tiles
 * and anything the base check rejects return None.
 */
using UnityEngine;

public class ActionTargetingImmunity : ActionTargetingBuff
{
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        CreatureStack c_stack = target.creature;
        if (!c_stack)
            return ActionTargetCheckInfo.None;

        var info = base.CheckTarget(target);
        if (info != ActionTargetCheckInfo.Action && info != ActionTargetCheckInfo.ActionHalf)
            return info;

        var groupSpirits = BravelandOnline.Core.Tables.CreatureGroups["skeletons"];
        for (int i = 0; i < groupSpirits.Count; ++i)
        {
            string cls = groupSpirits[i];
            // The match is on the exact class name, and a hit returns full Action even when the
            // base check gave ActionHalf.
            if (c_stack.creature.metadata.className == cls)
                return ActionTargetCheckInfo.Action;
        }
        return ActionTargetCheckInfo.None;
    }
}
