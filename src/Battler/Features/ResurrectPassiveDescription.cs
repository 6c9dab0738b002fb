/*
 * Writes the resurrected share from ResurrectOnDeath into a passive's description as a percent.
 */
using UnityEngine;

public class ResurrectPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string template;
    public ResurrectOnDeath resurrect;

    public override string ProcessDescription(string passive, string description)
    {
        // The Unity object check also skips an unassigned or destroyed component.
        if (this.passive.id != passive || string.IsNullOrEmpty(template) || !resurrect)
            return description;

        // A factor of 0.5 gives 50.
        description = description.Replace(template, Mathf.RoundToInt(resurrect.factor * 100).ToString());

        return description;
    }
}
