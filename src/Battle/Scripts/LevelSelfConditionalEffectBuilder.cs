/// <summary>
/// Also accepts any stack whose creature metadata equals self.creature.metadata, even outside the
/// level range.
/// </summary>
public class LevelSelfConditionalEffectBuilder : LevelConditionalEffectBuilder
{
    public CreatureMetadata self;

    public override bool CanAffect(CreatureStack stack){
        return base.CanAffect(stack)
            || self.creature.metadata == stack.creature.metadata;
    }
}
