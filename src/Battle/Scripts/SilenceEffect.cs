/*
 * Casted negative effect that raises a "silence" counter in the stack's custom attributes for a
 * set number of turns. The builder supplies the icon, description keys and duration. Each
 * application makes a Cookie that counts new turns, and the Effect adds its mark while attribute
 * values are computed.
 */
using LitJson;
using RalteNex;

public class SilenceEffect : CreatureStackEffectBuilder
{
    public const string Id = "Silence";

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = 0.5f;

    public int turns = 1;

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie(){
        return new Cookie(){
            data = this,
            indication = CreatureStackEffectIndication.Negative,
        };
    }

    private class Effect : CreatureStackEffect<SilenceEffect, Cookie>
    {
        public Effect(SilenceEffect builder) : base(builder)
        {

        }

        public override string id {
            get {
                // The id is always the constant Id, whatever className holds, while the
                // description keys use className when it is not empty.
                return Id;
            }
        }

        public override CreatureStackEffectType type
        {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override bool hasDescription {
            get {
                return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite);
            }
        }

        public override CreatureStackEffectDescription GetDescription(){
            return new CreatureStackEffectDescription(){
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description"),
            };
        }

        public override void Affect(CreatureAttributes attributes){
            // The counter is incremented rather than set, so other sources that also raise
            // "silence" add up; a reading of 0 before becomes 1.
            attributes.custom["silence"] = attributes.custom.Int("silence") + 1;
        }
    }

    private class Cookie : CreatureStackEffectCookie
    {
        public SilenceEffect data;
        public int turns = 0;

        public override string id {
            get {
                return Id;
            }
        }

        public override void OnNewTurn(){
            ++turns;
        }

        public override bool IsOver(){
            // Expires once the counted new turns reach data.turns, so a turns value of 2 lasts
            // through two new-turn calls.
            return turns >= data.turns;
        }
    }
}
