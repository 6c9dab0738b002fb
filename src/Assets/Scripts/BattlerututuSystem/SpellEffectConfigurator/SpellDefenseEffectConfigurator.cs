/*
 * Sets a defense effect's physical and magical buffs from one entry of a per-level table; a level
 * past the end uses the last entry, and other effect types are left alone.
 */
using UnityEngine;

public class SpellDefenseEffectConfigurator : SpellEffectConfigurator {
    public SpellLevelDefenseValue[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var defenseEffect = effect.effect as DefenseEffect;
        if (!defenseEffect) {
            return;
        }

        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            defenseEffect.physicalDefenseBuff = levels[level].physicalDefense;
            defenseEffect.magicalDefenseBuff = levels[level].magicalDefense;
        }
    }
}
