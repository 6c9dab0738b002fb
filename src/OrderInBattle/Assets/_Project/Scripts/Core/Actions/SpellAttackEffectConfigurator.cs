/*
 * Sets an AttackEffect's bonus from a per-level table, with the level clamped to the table. Other
 * effect types and an empty table are left unchanged.
 */
using UnityEngine;

public class SpellAttackEffectConfigurator : SpellEffectConfigurator
{
    public float[] levels;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect)
    {
        AttackEffect ae = effect.effect as AttackEffect;
        
        if (!ae)
            return;
        
        if (levels != null && levels.Length > 0)
        {
            // Example: a 3-entry table with level 7 uses the last entry.
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            ae.bonus = levels[level];
        }
    }
}
