/*
 * Casted speed modifier with cumulative cookies: each application adds a Cookie carrying its
 * builder, and the single Effect sums the bonus of every live cookie while attributes are
 * computed. The cookie's indication is keyed on bonus. The description comes from the icon fields
 * and from localized keys built from className or Id.
 */
using UnityEngine;
using RalteNex;

public class SpeedEffect : CreatureStackEffectBuilder
{
    public const string Id = "SpeedBonus";

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;

    public int bonus;
    public float iconScale = 0.5f;

    public override CreatureStackEffect CreateEffect(){
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie(){
        // The three indications are passed to Sign in negative, zero, positive order, keyed on
        // bonus.
        return new Cookie(){
            data = this,
            indication = bonus.Sign<CreatureStackEffectIndication>(
                CreatureStackEffectIndication.Negative,
                CreatureStackEffectIndication.None,
                CreatureStackEffectIndication.Positive
            ),
        };
    }

    public class Effect : CreatureStackEffect<SpeedEffect, Cookie>
    {
        public Effect(SpeedEffect builder) : base(builder)
        {

        }

        public override string id {
            get {
                return Id;
            }
        }

        public override CreatureStackEffectType type
        {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override void Activate(){
            
        }

        public override void Deactivate(){

        }

        public override void Affect(CreatureAttributes attributes){
            // A speed of 0 is left untouched, so bonuses never make a stationary stack move.
            if(attributes.speed == 0){
                return;
            }

            var speedBonus = 0;
            for(var i = 0; i < cookies.Count; ++i){
                speedBonus += cookies[i].data.bonus;
            }

            // The result is clamped to at least 1: speed 4 with bonuses of -2 and -3 gives max(1,
            // -1) = 1.
            attributes.speed = Mathf.Max(1, attributes.speed + speedBonus);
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
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public SpeedEffect data;

        public override string id {
            get {
                return Id;
            }
        }

        /// <summary>
        /// Always reports true; this cookie keeps no turn counter of its own.
        /// </summary>
        public override bool IsOver()
        {
            return true;
        }
    }
}
