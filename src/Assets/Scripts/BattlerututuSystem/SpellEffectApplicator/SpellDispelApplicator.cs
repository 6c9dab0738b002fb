using UnityEngine;

/// <summary>
/// Removes cast effects from a live stack. Its order of -1 is below the 1 used by the effect
/// applicators.
/// </summary>
public class SpellDispelApplicator : SpellApplicatorBase {
    // Rozwiewanie ma być przed wszystkim. W ten sposób efekty, które w swoim Apply Animation mają zdejmowanie efektów, zadziałają tak jak sobie designer wyobraził
    public override int order {
        get { return -1; }
    }

    public override void Apply(FieldTile target) {
        var stack = target.creature;
        if (!stack || stack.isDead) {
            return;
        }

        BattleScene.current.RemoveCastedEffects(stack);
    }
}
