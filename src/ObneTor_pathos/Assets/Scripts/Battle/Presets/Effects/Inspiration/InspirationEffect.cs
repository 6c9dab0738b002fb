/// <summary>
/// Builds a stacking inspiration that raises a stack's initiative. Each application adds a
/// cumulative Cookie with turnsLeft set to the builder's turns; every new turn counts it down, and
/// it is over at zero or below, so turns 1 lasts until the first new turn. Affect adds
/// initiativeIncrease once per cookie held, so three cookies with an increase of 2 give +6
/// initiative. The Effect and its cookies both report the fixed Id. Cookies carry no builder
/// reference, and the increase is always read from the builder that made the Effect.
/// </summary>
public class InspirationEffect : CreatureStackEffectBuilder {

    // Constants ---------------------------------------------------------------
    public const string Id = "Inspiration";

    // Fields ------------------------------------------------------------------
    public int initiativeIncrease;
    public int turns = 1;

    // CreatureEffectBuilder ---------------------------------------------------
    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        return new Cookie() { indication = CreatureStackEffectIndication.Positive, turnsLeft = turns };
    }


// Effect ------------------------------------------------------------------
private class Effect : CreatureStackEffect<InspirationEffect, Cookie> {

        // Constructor -------------------------------------------------------------
        public Effect(InspirationEffect builder) : base(builder) {
        }

        // CreatureStackEffect -----------------------------------------------------
        public override string id {
            get { return Id; }
        }

        public override CreatureStackEffectType type {
            get { return CreatureStackEffectType.Casted; }
        }


        // Events ------------------------------------------------------------------
        public override void Affect(CreatureAttributes attributes) {
            for (int i = cookies.Count - 1; i >= 0; --i) {
                attributes.initiative += builder.initiativeIncrease;
            }
        }
    }


    // Cookie ------------------------------------------------------------------
    private class Cookie : CumulativeCreatureStackEffectCookie {
        public int turnsLeft;


        // Properties --------------------------------------------------------------
        public override string id {
            get { return Id; }
        }


        // CreatureStackEffectCookie -----------------------------------------------
        public override void OnNewTurn() {
            --turnsLeft;
        }

        public override bool IsOver() {
            return turnsLeft <= 0;
        }
    }
}
