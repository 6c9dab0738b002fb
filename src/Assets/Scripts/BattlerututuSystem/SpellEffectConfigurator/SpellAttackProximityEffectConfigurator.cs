/*
 * Sets an attack proximity effect's bonus from a per-level table; the spell level is clamped into
 * range, and other effect types or an empty table leave the effect unchanged.
 */
using UnityEngine;

public class SpellAttackProximityEffectConfigurator : SpellEffectConfigurator {
    public float[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var attackEffect = effect.effect as AttackProximityEffect;
        if (!attackEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            attackEffect.bonus = levels[level];
        }
    }
}
