// A passive of a creature prefab: when its stack is set up, the feature's effect is added to the stack.
public abstract class CreatureFeature : CreatureScript
{
    public abstract CreatureStackEffect CreateEffect();

    public override void OnInitialize()
    {
        var effect = CreateEffect();
        if (effect != null)
            stack.AddEffectToList(effect);
    }
}
