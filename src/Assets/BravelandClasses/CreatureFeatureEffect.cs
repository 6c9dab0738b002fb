// The effect a CreatureFeature adds to its stack: it lasts the whole battle.
public abstract class CreatureFeatureEffect : CreatureStackEffect
{
    public override string id
    {
        get { return GetType().FullName; }
    }

    public override CreatureStackEffectType type
    {
        get { return CreatureStackEffectType.Mechanics; }
    }
}

public abstract class CreatureFeatureEffect<TFeature> : CreatureFeatureEffect where TFeature : CreatureFeature
{
    protected readonly TFeature data;

    protected CreatureFeatureEffect(TFeature data)
    {
        this.data = data;
    }
}
