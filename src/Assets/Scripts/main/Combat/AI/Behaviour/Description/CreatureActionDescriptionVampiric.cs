/*
 * Writes the aura's vampiric factor into the template as a rounded percentage, so 0.25 becomes
 * "25".
 */
using UnityEngine;

public class CreatureActionDescriptionVampiric : CreatureActionDescription {
    public string template;

    public ActionMeleeVampiricAura aura;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        int val = Mathf.RoundToInt(aura.factorVampiric * 100f);
        return description.Replace(template, val.ToString());
    }
}
