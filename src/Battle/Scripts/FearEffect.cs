/*
 * Stops its target from retaliating while a turn-counted cookie lasts. Stacks marked NoFear are
 * refused. The builder decides in CanAffect whether a stack may be affected, and the nested effect
 * raises the CantRetaliate counter in the stack's custom attributes.
 */
using LitJson;
using RalteNex;

// Frightens its target for some turns: it doesn't strike back. Stacks without fear are spared.
public class FearEffect : CreatureStackEffectBuilder
{
    public const string Id = "Fear";

    public int turns = 1;

    public override bool CanAffect(CreatureStack stack)
    {
        // The base check runs first, and && stops there, so a null or dead stack is refused before
        // its attributes are read.
        return base.CanAffect(stack) && !stack.GetEffectiveAttributes().custom.Bool(CreatureAttributes.NoFear);
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Negative);
    }

    class Effect : CreatureStackEffect<FearEffect, TurnsEffectCookie>
    {
        public Effect(FearEffect builder) : base(builder)
        {
        }

        public override string id
        {
            get { return builder.className.IfEmpty(Id); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // The counter is incremented, not set, so each effect applying it adds one.
            attributes.custom[CreatureAttributes.CantRetaliate] = attributes.custom.Int(CreatureAttributes.CantRetaliate) + 1;
        }
    }
}
