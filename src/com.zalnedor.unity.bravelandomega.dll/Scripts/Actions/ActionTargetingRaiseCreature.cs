/*
 * Targets tiles whose top dead creature can be raised, skipping any whose class name starts with
 * one of ignorePrefixes. It then applies the usual placement checks and marks valid tiles with the
 * Neutral accent.
 */
using UnityEngine;


public class ActionTargetingRaiseCreature : ActionTargetingPlaceCreature
{
    public string[] ignorePrefixes;

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        var stack = target.GetTopDeadCreature();
        if (!stack)
            return ActionTargetCheckInfo.None;

        if (ignorePrefixes != null && ignorePrefixes.Length > 0)
        {
            var cl = stack.creature.metadata.className;
            for (int i = 0; i < ignorePrefixes.Length; ++i)
            {
                if (cl.StartsWith(ignorePrefixes[i]))
                    return ActionTargetCheckInfo.None;
            }
        }
        // The base check then requires that no live creature stands on the tile and that the
        // configured or owner creature fits there.
        return base.CheckTarget(target);
    }

    public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
    {
        if (check == ActionTargetCheckInfo.Action)
        {
            accent = FieldTileAccent.Neutral;
            return true;
        }
        return false;
    }
}
