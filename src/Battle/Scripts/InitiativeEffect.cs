/*
 * Changes its target's initiative by a flat amount while a turn-counted cookie lasts. The builder
 * holds the bonus and the turns, and the nested effect adds the bonus when attributes are
 * computed.
 */
using RalteNex;

// Raises (or, below zero, lowers) its target's initiative for some turns.
public class InitiativeEffect : CreatureStackEffectBuilder
{
    public const string Id = "Initiative";

    public int initiativeBonus;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // Only a negative bonus shows as Negative; zero shows as Positive.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, initiativeBonus < 0 ? CreatureStackEffectIndication.Negative : CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<InitiativeEffect, TurnsEffectCookie>
    {
        public Effect(InitiativeEffect builder) : base(builder)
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
            // For example, an initiative of 10 with a bonus of -3 becomes 7.
            attributes.initiative += builder.initiativeBonus;
        }
    }
}
