/*
 * Writes ReapingSoulsFeature's heal factor into a passive's description as a whole percent.
 */
using UnityEngine;

public class ReapingSoulsPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ReapingSoulsFeature feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        // A healFactor of 0.35 gives 35.
        description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(feature.healFactor*100)).ToString());

        return description;
    }
}
