/*
 * Makes a creature's dealt damage 20% stronger against undead targets by multiplying the damage
 * factor.
 */
using UnityEngine;
using RalteNex;

public class UndeadPunisherFeature : CreatureFeature {

    // CreatureFeature ---------------------------------------------------------
    public override CreatureStackEffect CreateEffect() {
        return new Effect();
    }


    // Effect ------------------------------------------------------------------
    private class Effect : CreatureFeatureEffect {

        // CreatureStackEffect -----------------------------------------------------
        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage) {
            if (!target) {
                return;
            }
            // Multiplies rather than adds, so a factor of 1.5 becomes 1.8; without a target
            // nothing changes.
            if (target.creature.metadata.faction == CreatureFaction.Undead) {
                damage.damageFactor *= Utilities.ToFix64(1.2f);
            }
        }
    }
}
