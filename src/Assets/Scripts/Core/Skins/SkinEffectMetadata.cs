/*
 * Splits a skin bonus into a data asset and a runtime effect: the asset builds the effect,
 * describes it and decides which stacks it applies to, and the effect carries the owning skin and,
 * in the generic form, its typed data. Runtime skin effects report no id, are always active, use
 * the Mechanics type and show no indication.
 */
using BravelandOnline;
using UnityEngine;

public abstract class SkinEffectMetadata : ScriptableObject
{
    public abstract SkinEffect CreateEffect(SkinMetadata skin);

    public abstract string GetDescription();

    /// <summary>
    /// By default, a bonus applies only to stacks whose creature has the skin's faction.
    /// </summary>
    public virtual bool CanAffect(SkinMetadata skin, CreatureStack stack)
    {
        return stack.creature.metadata.faction == skin.faction;
    }
}

public abstract class SkinEffect : CreatureStackEffect
{
    public SkinEffect(SkinMetadata skin)
    {
        this.skin = skin;
    }

    public SkinMetadata skin
    {
        get;
        protected set;
    }

    public override string id
    {
        get { return null; }
    }

    public override bool isActive
    {
        get { return true; }
    }

    public override CreatureStackEffectType type
    {
        get { return CreatureStackEffectType.Mechanics; }
    }

    public override CreatureStackEffectIndication GetIndication()
    {
        return CreatureStackEffectIndication.None;
    }
}

public abstract class SkinEffect<T> : SkinEffect where T : SkinEffectMetadata
{
    protected T data
    {
        get;
        private set;
    }

    public SkinEffect(T data, SkinMetadata skin) : base(skin)
    {
        this.data = data;
    }
}
