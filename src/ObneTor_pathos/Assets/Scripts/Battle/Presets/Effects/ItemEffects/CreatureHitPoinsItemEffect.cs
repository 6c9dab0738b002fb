/*
 * Changes the max hit points of stacks of one creature type on one side by a percentage, never
 * below 1.
 */
using UnityEngine;
using FixMath.NET;

public class CreatureHitPointsItemEffect : ItemEffect {

    // Fields ------------------------------------------------------------------
    public PlayerSide side;

    [CreatureType]
    public string creatureType;
    public int percent;

    // ItemEffect --------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        return stack.player.side == side && stack.creature.metadata.className == creatureType;
    }

    // CreatureStackEffect -----------------------------------------------------
    public override void Affect(CreatureStack target, CreatureAttributes attributes) {
        // Max 80 with percent 25 gains Round(20), giving 100; -100 percent gives 0, raised to 1.
        attributes.maxHitPoints = Mathf.Max(1, attributes.maxHitPoints +
            (int)Fix64.Round((Fix64)attributes.maxHitPoints * ((Fix64)percent / 100)));
    }
}
