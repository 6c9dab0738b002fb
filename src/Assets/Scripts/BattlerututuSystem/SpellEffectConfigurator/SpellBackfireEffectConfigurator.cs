/*
 * Sets a backfire effect's backfireFactor from a per-level table; levels past the end use the last
 * entry, and other effect types are left unchanged.
 */
using UnityEngine;

public class SpellBackfireEffectConfigurator : SpellEffectConfigurator {
    public float[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var backfireEffect = effect.effect as BackfireEffect;
        if (!backfireEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            backfireEffect.backfireFactor = levels[level];
        }
    }
}
