/*
 * Sets an initiative effect's integer bonus from a per-level table; levels past the end use the
 * last entry, and other effect types are left unchanged.
 */
using UnityEngine;

public class SpellInitiativeEffectConfigurator : SpellEffectConfigurator {
    public int[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var initiativeEffect = effect.effect as InitiativeEffect;
        if (!initiativeEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            initiativeEffect.initiativeBonus = levels[level];
        }
    }
}
