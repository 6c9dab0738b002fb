/*
 * Builds a freeze effect that stops a creature stack from moving for a set number of turns.
 * CreateEffect returns the Effect, which is flagged CantMove and raises a "cantMove" counter in
 * the stack's custom attributes. CreateEffectCookie returns one Cookie per application; the cookie
 * counts new turns and reports the freeze over once that count reaches the builder's turns.
 * CanAffect refuses stacks whose effective attributes carry "soaring", and Affect skips them
 * again.
 */
using UnityEngine;
using LitJson;
using PPTech;
using RalteNex;

public class FreezeEffect : CreatureStackEffectBuilder {

    // Constants ---------------------------------------------------------------
    public const string Id = "Freeze";

    // Fields ------------------------------------------------------------------
    public PPSpriteBundle iconBundle;

    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    /// <summary>
    /// Number of new turns a cookie lasts; with 1, the first OnNewTurn brings the cookie's count to
    /// 1 and IsOver turns true.
    /// </summary>
    public int turns = 1;
    public bool activateBeforeTurn;
    public float iconScale = 0.5f;

    // CreatureStackEffectBuilder ----------------------------------------------
    public override CreatureStackEffect CreateEffect() {
        return new Effect(this) { flags = CreatureStackEffectFlags.CantMove };
    }

    public override CreatureStackEffectCookie CreateEffectCookie() {
        return new Cookie() { data = this, indication = CreatureStackEffectIndication.Negative };
    }

    public override bool CanAffect(CreatureStack stack) {
        bool result = base.CanAffect(stack);
        if (result) {
            CreatureAttributes attributes = stack.GetEffectiveAttributes();
            // A soaring stack can't be frozen even when the base checks pass.
            if (attributes.custom.Bool("soaring")) {
                return false;
            }
        }
        return result;
    }

    // Effect ------------------------------------------------------------------
    private class Effect : CreatureStackEffect<FreezeEffect, Cookie> {

        // Constructor -------------------------------------------------------------
        public Effect(FreezeEffect builder) : base(builder) {
            activateBeforeTurn = builder.activateBeforeTurn;
            // Set unconditionally, unlike activateBeforeTurn, which is copied from the builder.
            activateOnWaiting = true;
        }

        // CreatureEffect ----------------------------------------------------------
        public override string id {
            get {
                // A builder with an empty className falls back to the shared Id; the description
                // keys below use the same fallback.
                return string.IsNullOrEmpty(builder.className) ? FreezeEffect.Id : builder.className;
            }
        }

        public override CreatureStackEffectType type {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override bool hasDescription {
            get {
                // A description is offered only when both an icon bundle and a sprite name are
                // set.
                return (builder.iconBundle != null) && !string.IsNullOrEmpty(builder.iconSprite);
            }
        }

        public override CreatureStackEffectDescription GetDescription() {
            // Title and text come from localization keys built as Effects.<className or
            // Freeze>.Title and .Description.
            return new CreatureStackEffectDescription {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = RalteNex.Localization.GetMessage("Effects." + builder.className.IfEmpty(FreezeEffect.Id) + ".Title"),
                text = RalteNex.Localization.GetMessage("Effects." + builder.className.IfEmpty(FreezeEffect.Id) + ".Description")
            };
        }

        public override void Affect(CreatureAttributes attributes) {
            if (!attributes.custom.Bool("soaring")) {
                // Increments rather than sets the counter, so other contributions to cantMove in
                // the same attribute pass are kept.
                attributes.custom["cantMove"] = attributes.custom.Int("cantMove") + 1;
                return;
            }

        }
    }

    // Cookie ------------------------------------------------------------------
    private class Cookie : CreatureStackEffectCookie {

        public FreezeEffect data;
        /// <summary>
        /// Counts new turns since this cookie was created, starting at 0.
        /// </summary>
        public int turns;

        public override string id {
            get {
                return FreezeEffect.Id;
            }
        }

        public override void OnNewTurn() {
            ++turns;
        }

        public override bool IsOver() {
            // A builder with turns of 0 or less makes the cookie over at once.
            return turns >= data.turns;
        }
    }
}
