/*
 * Heals the activator by value in the configured mode. A creature with the "cantHeal" custom flag
 * still goes through TakeHealing, but with 0.
 */
using FixMath.NET;
using LitJson;

public class HealingApplicator : ActivatableApplicator
{
	public CreatureStackHealing healingMode;
	public int value;

	public override void Apply(AnimatedActivatable activatable, AnimationSequence animationSequence, CreatureStack activator)
	{
		CreatureAttributes attrs = activator.GetEffectiveAttributes();

		if(attrs.custom.Bool("cantHeal"))
		{
			activator.TakeHealing(null, null, 0, healingMode, animationSequence);
		}
		else
		{
			activator.TakeHealing(null, null, value, healingMode, animationSequence);
		}
		
	}
}
