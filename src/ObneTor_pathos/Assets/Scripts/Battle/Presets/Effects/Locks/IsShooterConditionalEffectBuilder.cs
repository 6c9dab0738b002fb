/// <summary>
/// Narrows the base conditional builder so only shooter creatures can be affected.
/// </summary>
public class IsShooterConditionalEffectBuilder : ConditionalEffectBuilder {

    // Methods -----------------------------------------------------------------
    public override bool CanAffect(CreatureStack stack) {
        return base.CanAffect(stack) && stack.creature.isShooter;
    }
}
