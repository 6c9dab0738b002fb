/*
 * Replaces the rounds placeholder in a passive's description with the attack effect's turn count,
 * followed by the localized word for round.
 */
using PPTech;
using UnityEngine;
using RalteNex;

public class EvilEyePassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string templateRounds;
    public AttackEffect effect;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || effect == null)
            return description;

        if (!string.IsNullOrEmpty(templateRounds))
        {
            // The text becomes the number, a space, and then the form that PPText.Decline returns
            // for effect.turns out of the three localized round words.
            description = description.Replace(templateRounds, string.Format("{0} {1}", effect.turns, PPText.Decline(effect.turns, Localization.GetMessage("Common.Round"), Localization.GetMessage("Common.RoundGenitive"), Localization.GetMessage("Common.RoundGenitivePlural"))));
        }
        return description;
    }
}
