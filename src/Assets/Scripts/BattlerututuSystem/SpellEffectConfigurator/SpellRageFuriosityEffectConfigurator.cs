/*
 * Sets a rage furiosity effect's factor from a per-level table; levels past the end use the last
 * entry, and other effect types are left unchanged.
 */
using UnityEngine;

public class SpellRageFuriosityEffectConfigurator : SpellEffectConfigurator {
    public float[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var furiosityEffect = effect.effect as SpellRageFuriosityEffect;
        if (!furiosityEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            furiosityEffect.factor = levels[level];
        }
    }
}
