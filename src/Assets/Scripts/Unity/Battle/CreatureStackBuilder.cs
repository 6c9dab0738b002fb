/*
 * Lets a creature prefab supply its own stack count: Configure succeeds only if a Creature sits on
 * the same object.
 */
using UnityEngine;

public class CreatureStackBuilder : CreatureStackBuilderBase
{
    public int count;

    public override bool Configure(BattlePlayerBase player)
    {
        return GetComponent<Creature>() != null;
    }

    public override Creature ConfigureStack(CreatureStack stack, BattlePlayerBase player)
    {
        stack.count = count;
        // Destroy removes only this builder component, at the end of the frame, so the Creature is
        // still returned.
        Destroy(this);
        return GetComponent<Creature>();
    }
}
