/*
 * Sets a concentration factor effect's factor from a per-level table; levels past the end use the
 * last entry, and other effect types are left unchanged.
 */
using UnityEngine;

public class SpellConcentrationFactorEffectConfigurator : SpellEffectConfigurator {
    public float[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var concentrationEffect = effect.effect as ConcentrationFactorEffect;
        if (!concentrationEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            concentrationEffect.factor = levels[level];
        }
    }
}
