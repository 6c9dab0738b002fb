/*
 * Replaces the template placeholder with the random buff action's maximum target count and logs
 * that count to the Unity console; without an action the text is returned unchanged.
 */
using RalteNex;
using System;
using UnityEngine;

public class CreatureActionDescriptionBuffMassBard : CreatureActionDescription {
	
	public ActionBuffRandom action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!action) return description;
		if (!string.IsNullOrEmpty(template)) {
			int value = action.maxTargets;
			Debug.Log("Targets"+value.ToString());
			description = description.Replace(template, value.ToString());
		}
		return description;
	}
}
