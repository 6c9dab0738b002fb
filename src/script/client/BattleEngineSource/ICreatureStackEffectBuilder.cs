/// <summary>
/// Factory for creature stack effects and their cookies, with a check for whether a given stack
/// qualifies.
/// </summary>
public interface ICreatureStackEffectBuilder 
{
	CreatureStackEffect CreateEffect();
	CreatureStackEffectCookie CreateEffectCookie();

	bool CanAffect( CreatureStack stack );
}
