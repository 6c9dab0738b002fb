using UnityEngine;

// A component that makes an effect (and its cookie) for the stacks it can affect.
public abstract class CreatureStackEffectBuilder : MonoBehaviour, ICreatureStackEffectBuilder
{
    public string className;

    public abstract CreatureStackEffect CreateEffect();

    public abstract CreatureStackEffectCookie CreateEffectCookie();

    public virtual bool CanAffect(CreatureStack stack)
    {
        return stack != null && !stack.isDead;
    }
}
