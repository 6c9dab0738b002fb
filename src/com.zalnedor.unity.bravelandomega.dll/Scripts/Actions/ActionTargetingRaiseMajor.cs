/*
 * Targets tiles whose top dead creature can be raised, and uses that dead creature for the
 * placement fit test. Undead creatures and members of the "spirits" creature group are rejected,
 * and valid tiles get the Neutral accent.
 */
using System;
using UnityEngine;

public class ActionTargetingRaiseMajor : ActionTargetingPlaceBase
{
    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        var creature = GetCreature(target);
        if (!creature)
            return ActionTargetCheckInfo.None;

        var cls = creature.metadata.className;
        var faction = creature.metadata.faction;

        // The key is checked before the group lookup, so a table without "spirits" only excludes
        // the undead faction.
        if (faction == CreatureFaction.Undead || (BravelandOnline.Core.Tables.CreatureGroups.ContainsKey("spirits") && BravelandOnline.Core.Tables.CreatureGroups["spirits"].Contains(cls)))
            return ActionTargetCheckInfo.None;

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

    public override Creature GetCreature(FieldTile target)
    {
        var stack = target.GetTopDeadCreature();
        return stack ? stack.creature : null;
    }
}
