// Builds the effect of another builder, for the stacks that meet the subclass's condition.
public abstract class ConditionalEffectBuilder : CreatureStackEffectBuilder
{
    public CreatureStackEffectBuilder effect;

    public override CreatureStackEffect CreateEffect()
    {
        return effect.CreateEffect();
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return effect.CreateEffectCookie();
    }

    public override bool CanAffect(CreatureStack stack)
    {
        return effect != null && effect.CanAffect(stack);
    }
}
