using UnityEngine;

// The builder on a creature's prefab for a stack of one such creature (a boss): the stack shows
// its health bar and the boss mark instead of a count.
public class SingleStackBuilder : CreatureStackBuilder
{
    public override Creature ConfigureStack(CreatureStack stack, BattlePlayerBase player)
    {
        stack.indicationType = CreatureStackIndicationType.Boss;
        stack.showHealthBar = true;
        return base.ConfigureStack(stack, player);
    }
}
