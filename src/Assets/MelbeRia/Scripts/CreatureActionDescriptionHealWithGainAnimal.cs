/*
 * Writes the heal value scaled by stack size, and the gain percentage, into their placeholders.
 */
using UnityEngine;

public class CreatureActionDescriptionHealWithGainAnimal : CreatureActionDescription {

	public ActionHealWithAnimalGain action;

	public string template;
	public string templatePercent;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!string.IsNullOrEmpty(template)) {
			int count = stack ? stack.count : 1;
			int value = action.value * count;
			description = description.Replace(template, value.ToString());
		}
		if (!string.IsNullOrEmpty(templatePercent)) {
			// The float product is not rounded to an integer, e.g. 0.25 prints 25 and 0.125 prints
			// 12.5.
			description = description.Replace(templatePercent, (action.gainPercent * 100f).ToString());
		}
		return description;
	}


}
