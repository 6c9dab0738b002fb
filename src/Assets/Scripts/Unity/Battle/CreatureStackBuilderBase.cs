/*
 * A builder first checks a player, then fills a stack and returns its Creature.
 */
using UnityEngine;

public abstract class CreatureStackBuilderBase : MonoBehaviour
{
    public abstract bool Configure(BattlePlayerBase player);
    public abstract Creature ConfigureStack(CreatureStack stack, BattlePlayerBase player);
}
