/*
 * Applies each configured effect builder to the creature on the spell's target tile, scaled by the
 * owner's stack count (1 without an owner). It reads targetTile rather than its argument and does
 * nothing on an empty tile or with no effects.
 */
using RalteNex;
public class BuffSpell : LegacySpell {
    public CreatureStackEffectBuilder[] effects;

    protected override void Apply(FieldTile target) {
        CreatureStack targetCreature = this.targetTile.creature;
        if (targetCreature == null) {
            return;
        }
        if ((this.effects == null) || (this.effects.Length == 0)) {
            return;
        }
        for (int i = 0; i < this.effects.Length; i++) {
            SingletonBehaviour<BattleScene>.current.AddEffect(this.effects[i], this.player, targetCreature, this.owner ? this.owner.count : 1, this.animationSequence);
        }
    }
}
