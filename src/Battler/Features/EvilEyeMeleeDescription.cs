/*
 * Puts a melee action's attack success chance into a passive's description text. The text is left
 * unchanged for other passives or an empty template.
 */
using UnityEngine;

public class EvilEyeMeleeDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ActionMelee effect;
    public string template;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(template))
            return description;

        // Only the first AttackEffect entry counts, and later entries are ignored. For example, a
        // successPercent of 33.6 is written as 34.
        foreach (var effect in this.effect.effects)
        {
            var specEff = effect.effect as AttackEffect;
            if (specEff != null)
            {
                description = description.Replace(template, Mathf.RoundToInt(effect.successPercent).ToString());
                break;
            }
        }

        return description;
    }
}
