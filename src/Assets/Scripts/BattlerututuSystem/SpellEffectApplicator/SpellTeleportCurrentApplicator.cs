/*
 * Moves the stack whose turn it is onto the target tile if that tile is free for its creature,
 * then runs the tile's actions for it.
 */
using UnityEngine;

public class SpellTeleportCurrentApplicator : SpellApplicatorBase {
    public override void Apply(FieldTile target) {
        var stack = BattleScene.current.currentStack;
        if (!stack || !target.IsFreeForCreature(stack.creature)) {
            return;
        }

        stack.SetPosition(target.transform.position);
        target.AttachStack(stack);
        BattleScene.current.AnimateTileActions(stack, action.animationSequence);
    }
}
