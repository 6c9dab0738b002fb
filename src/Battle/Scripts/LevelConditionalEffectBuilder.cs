/// <summary>
/// Accepts a stack when the base check passes and its creature level is within minLevel..maxLevel
/// inclusive.
/// </summary>
public class LevelConditionalEffectBuilder : ConditionalEffectBuilder
{
    public int minLevel;
    public int maxLevel;

    public override bool CanAffect(CreatureStack stack){
        return base.CanAffect(stack)
            && minLevel <= stack.creature.metadata.level
            && !(stack.creature.metadata.level > maxLevel);
    }
}
