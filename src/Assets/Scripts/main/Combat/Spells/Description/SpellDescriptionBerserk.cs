/*
 * Fills a berserk spell description. "#X#" gets baseValue plus perLevelValue times the player
 * level, so base 2, per level 1 and player level 3 give 5. "#Y#" gets the effect bonus times 100,
 * and the template gets the turn count followed by the round word that PPText.Decline picks from
 * three localized forms.
 */
using System;
using RalteNex;

public class SpellDescriptionBerserk : SpellDescription {
    public ActionTargetingBuffLeadership berserkConfigurator;

    public BerserkEffect berserkEffect;

    public string template;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        description = description.Replace("#X#", (this.berserkConfigurator.levels[level].baseValue + this.berserkConfigurator.levels[level].perLevelValue * playerLevel).ToString());
        if (this.berserkEffect != null) description = description.Replace("#Y#", (this.berserkEffect.bonus * 100f).ToString());
        if (!String.IsNullOrEmpty(this.template) && (this.berserkEffect != null)) {
            description = description.Replace(this.template, String.Format("{0} {1}", this.berserkEffect.turns, PPText.Decline(this.berserkEffect.turns, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"), Localization.GetMessage("Common.RoundGenitivePlural"))));
        }
        return description;
    }
}
