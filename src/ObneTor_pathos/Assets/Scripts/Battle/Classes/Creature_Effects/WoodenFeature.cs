/*
 * Makes a creature take more damage from burning attacks: every damage input flagged Burning has
 * its factor multiplied by one plus woodenFactor.
 */
using FixMath.NET;
using RalteNex;

public class WoodenFeature : CreatureFeature {

    // Fields ------------------------------------------------------------------
    public float woodenFactor = 0.3f;


    // CreatureFeature ---------------------------------------------------------
    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }


    // Effect ------------------------------------------------------------------
    private class Effect : CreatureFeatureEffect {

        // Fields ------------------------------------------------------------------
        private WoodenFeature _feature;

        public Effect(WoodenFeature feature) {
            // Keeps the feature so woodenFactor is read at hit time rather than copied.
            _feature = feature;
        }

        // CreatureStackEffect -----------------------------------------------------
        public override CreatureStackEffectType type {
            get {
                return CreatureStackEffectType.MechanicsHighlighted;
            }
        }

        public override void AffectTakenDamage(CreatureStack source, ActionBase action,
            ref DamageInput damage) {

            // Damage without the Burning flag passes unchanged.
            if ((damage.flags & ActionDamageFlags.Burning) == 0) {
                return;
            }
            // With the default 0.3, a factor of 1 becomes 1.3; a negative woodenFactor lowers
            // burning damage instead.
            damage.damageFactor *= Fix64.One + Utilities.ToFix64(_feature.woodenFactor);
        }
    }
}
