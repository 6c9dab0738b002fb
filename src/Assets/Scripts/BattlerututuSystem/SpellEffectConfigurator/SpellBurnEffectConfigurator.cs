/*
 * Gives a burn effect the same per-level damage that a linked damage applicator would deal,
 * computed from that applicator's level table.
 */
using UnityEngine;

public class SpellBurnEffectConfigurator : SpellEffectConfigurator {
    public SpellDamageApplicator damage;

    public override void Configure(int level, BattlePlayerBase player, ref ActionEffect effect) {
        var burnEffect = effect.effect as BurnEffect;
        if (!burnEffect) {
            return;
        }

        if (damage.levels != null && damage.levels.Length > 0) {
            level = Mathf.Clamp(level, 0, damage.levels.Length - 1);
            // Base plus per-level value times the caster's level, stored as both min and max;
            // player-side casters also get the player-spell flag.
            int dmg = damage.levels[level].baseValue + damage.levels[level].perLevelValue * player.level;
            burnEffect.damage.minValue = burnEffect.damage.maxValue = dmg;
            if (player.side == PlayerSide.Player) {
                burnEffect.damage.flags |= ActionDamageFlags.DamageFromPlayerSpell;
            }
        }
    }
}
