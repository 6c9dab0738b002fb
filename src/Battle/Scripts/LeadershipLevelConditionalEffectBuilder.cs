/*
 * Passes a stack when the base check and level range hold and its count times leadership does not
 * exceed me's count times leadershipCoef; for example 10 times 5 is 50, which admits 6 times 8, or
 * 48.
 */
using UnityEngine;

public class LeadershipLevelConditionalEffectBuilder : ConditionalEffectBuilder
{
    public int leadershipCoef;
    public int minLevel;
    public int maxLevel;
    public Creature me;

    public override bool CanAffect(CreatureStack stack){
        var leadership = stack.count * stack.creature.metadata.leadership;
        return base.CanAffect(stack)
            && (minLevel <= stack.creature.metadata.level && stack.creature.metadata.level <= maxLevel)
            && !(me.stack.count * (leadershipCoef) < leadership);
    }
}
