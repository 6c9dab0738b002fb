/*
 * Base component for pluggable pieces held by an AnimatedActionBase. Every hook does nothing by
 * default, order is 0, and CanAffect reports None, so subclasses override only the stages they
 * need.
 */
using UnityEngine;

public abstract class ActionApplicatorBase : MonoBehaviour
{
    public AnimatedActionBase action { get; set; }

    public virtual int order
    {
        get { return 0; }
    }
    
    public virtual void PreAnimate(FieldTile t)
    {
    }

    public virtual void PreApply(FieldTile target)
    {
    }
    
    public virtual void Apply(FieldTile target)
    {
    }

    public virtual void PostApply(FieldTile target)
    {
    }
    
    public virtual void SetDamageInput(ref DamageInput input)
    {
    }

    public virtual void SetHealingValue(ref HealingInput value)
    {
    }
    
    public virtual ActionFilterTargetReason CanAffect(FieldTile target)
    {
        return ActionFilterTargetReason.None;
    }
}
