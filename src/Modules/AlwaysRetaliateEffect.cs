/*
 * Defines a timed positive buff. The builder hands out a Cookie that counts down the remaining
 * turns and an Effect that, while applied, adds one to the creature's "alwaysRetaliate" custom
 * attribute. Both report their id as the builder's className, or "AlwaysRetaliate" when that is
 * empty. The same key also builds the localization keys for the buff's title and text.
 */
#pragma warning disable 414, 219, 429, 168

using FixMath.NET;
using LitJson;
using RalteNex;
using BravelandOnline.Core;

using UnityEngine;

public class AlwaysRetaliateEffect : CreatureStackEffectBuilder
{
    public const string Id = "AlwaysRetaliate";

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // turnsLeft starts at turns, so with the default of 1 the cookie reports IsOver after the
        // first OnNewTurn, and a value of 0 or less is over at once.
        return new Cookie
        {
            data = this,
            turnsLeft = this.turns,
            indication = CreatureStackEffectIndication.Positive,
        };
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public int turns = 1;
    public float iconScale = 0.5f;

    public class Effect : CreatureStackEffect<AlwaysRetaliateEffect, Cookie>
    {
        public Effect(AlwaysRetaliateEffect builder) : base(builder) { }

        public override string id
        {
            get { return builder.className.IfEmpty(Id); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        /// <summary>
        /// A description is offered only when both the icon bundle and the sprite name are set.
        /// </summary>
        public override bool hasDescription { get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); } }


        public override void Activate() { }
        public override void Deactivate() { }

        public override void Affect(CreatureAttributes attributes)
        {
            // This adds to the existing value instead of setting it, so two applications on one
            // creature leave a count of 2.
            attributes.custom["alwaysRetaliate"] = attributes.custom.Int("alwaysRetaliate") + 1;
        }

        public override CreatureStackEffectDescription GetDescription()
        {
            return new CreatureStackEffectDescription
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
 
                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description"),
            };
        }
    }

    public class Cookie : CreatureStackEffectCookie
    {
        public AlwaysRetaliateEffect data;
        public int turnsLeft;

        public override string id
        {
            get { return data.className.IfEmpty(Id); }
        }

        public override void OnNewTurn()
        {
            turnsLeft--;
        }

        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }
}
