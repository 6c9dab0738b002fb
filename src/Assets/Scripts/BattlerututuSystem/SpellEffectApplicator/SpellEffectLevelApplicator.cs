/*
 * Same two-phase effect application as SpellEffectApplicator, but limited to creatures whose
 * metadata level is no higher than a cap chosen by spell level.
 */
using UnityEngine;

public class SpellEffectLevelApplicator : SpellApplicatorBase {
    public ActionEffect effect;
    public SpellEffectConfigurator effectConfigurator;
    public int[] maxLevels;
    private bool _apply;
    private ActionEffectApplyData _applyData;
    private int _maxLvl;

    public override int order {
        get { return 1; }
    }

    public override void Configure(int level, BattlePlayerBase player) {
        if (effectConfigurator) {
            effectConfigurator.Configure(level, player, ref effect);
        }

        // The cap is indexed by the clamped spell level: with entries 2 and 4, spell level 5
        // clamps to index 1 and the cap is 4.
        _maxLvl = maxLevels[Mathf.Clamp(level, 0, maxLevels.Length - 1)];
    }

    public override void PreApply(FieldTile target) {
        var stack = target.creature;
        // Creatures above the cap are dropped before PreAnimate, so no roll or animation happens
        // for them, and Apply later finds _apply false.
        if (!stack || stack.isDead || stack.creature.metadata.level > _maxLvl) {
            return;
        }

        _applyData = effect.PreAnimate(stack, spell.animationSequence);
        _apply = true;
    }

    public override void Apply(FieldTile target) {
        if (!_apply) {
            return;
        }

        _apply = false;
        _applyData.Apply(spell.player, target.creature, 1, spell.animationSequence);
        _applyData = default(ActionEffectApplyData);
    }
}
