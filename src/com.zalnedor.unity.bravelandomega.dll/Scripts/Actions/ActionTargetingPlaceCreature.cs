/*
 * Places the configured creature, and falls back to the owner's creature when none is set.
 */
using UnityEngine;

public class ActionTargetingPlaceCreature : ActionTargetingPlaceBase
{
    public Creature creature;

    public override Creature GetCreature(FieldTile target)
    {
        var c = creature;
        if (!c && owner)
            c = owner.creature;
        return c;
    }
}
