/*
 * Fills a defense brew description. The template gets the magical defense at the spell level, and
 * templateTurns gets the effect's turn count plus the declined localized round word. Each part is
 * skipped independently when its token or source is missing.
 */
using System;
using RalteNex;

public class SpellDescriptionCourageBrew : SpellDescription {
    public SpellDefensePercentEffectConfigurator effect;

    public DefensePercentEffect defenseEffect;

    public string template;

    public string templateTurns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if (!String.IsNullOrEmpty(this.template) && (this.effect != null)) {
            description = description.Replace(this.template, this.effect.levels[level].magicalDefense.ToString());
        }
        if (!String.IsNullOrEmpty(this.templateTurns) && (this.defenseEffect != null)) {
            description = description.Replace(this.templateTurns, String.Format("{0} {1}", this.defenseEffect.turns, PPText.Decline(this.defenseEffect.turns, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"), Localization.GetMessage("Common.RoundGenitivePlural"))));
        }
        return description;
    }
}
