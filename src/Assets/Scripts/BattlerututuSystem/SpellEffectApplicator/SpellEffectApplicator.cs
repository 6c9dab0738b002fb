/*
 * Spell applicator that puts one configured effect on the target tile's creature in two phases.
 * Configure lets an optional configurator adjust the effect for the spell level. PreApply rolls
 * and animates through PreAnimate and stores the outcome, and Apply then commits it. CanAffect
 * reports whether the creature's current effects would block it.
 */
using UnityEngine;

public class SpellEffectApplicator : SpellApplicatorBase {
    public ActionEffect effect;
    public SpellEffectConfigurator effectConfigurator;
    private bool _apply;
    private ActionEffectApplyData _applyData;

    public override int order {
        get { return 1; }
    }

    public override void Configure(int level, BattlePlayerBase player) {
        if (effectConfigurator) {
            effectConfigurator.Configure(level, player, ref effect);
        }
    }

    public override void PreApply(FieldTile target) {
        var stack = target.creature;
        if (!stack || stack.isDead) {
            return;
        }

        _applyData = effect.PreAnimate(stack, spell.animationSequence);
        // _apply only records that PreApply reached a live stack; whether the roll succeeded is
        // held in _applyData, whose Apply returns null on a failed roll.
        _apply = true;
    }

    public override void Apply(FieldTile target) {
        if (!_apply) {
            return;
        }

        _apply = false;
        _applyData.Apply(spell.player, target.creature, 1, spell.animationSequence);
        // Resetting both fields means each PreApply allows one Apply; a second Apply without a new
        // PreApply does nothing.
        _applyData = default(ActionEffectApplyData);
    }

    public override ActionFilterTargetReason CanAffect(FieldTile target) {
        // Returns Unknown for a missing tile, creature or builder; otherwise the first non-None
        // reason from an existing effect wins, before the base check runs.
        if (!target || !target.creature || !effect.effect) {
            return ActionFilterTargetReason.Unknown;
        }

        var stack = target.creature;
        if (stack.effects == null) {
            return ActionFilterTargetReason.None;
        }

        for (int j = 0; j < stack.effects.Count; j++) {
            var activeEffect = stack.effects[j];

            var reason2 = activeEffect.CheckIncomingEffect(effect.effect);
            if (reason2 != ActionFilterTargetReason.None) {
                return reason2;
            }
        }

        return base.CanAffect(target);
    }
}
