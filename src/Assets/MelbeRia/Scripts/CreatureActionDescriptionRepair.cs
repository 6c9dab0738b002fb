/*
 * Writes the raise action's two spawn leadership values, the special one into lead0 and the
 * default one into lead1; with no action the text is returned unchanged.
 */
using UnityEngine;

public class CreatureActionDescriptionRessurect : CreatureActionDescription {

	public ActionTargetedRaiseMajor action;

	public string lead0;
	public string lead1;


	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!action) return description;

		if (!string.IsNullOrEmpty(lead0)) {
			description = description.Replace(
				lead0, action.specialSpawnLeadership.ToString());
		}
		if (!string.IsNullOrEmpty(lead1)) {
			description = description.Replace(
				lead1, action.defaultSpawnLeadership.ToString());
		}
		return description;
	}
}
