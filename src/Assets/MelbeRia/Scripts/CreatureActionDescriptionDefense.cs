/*
 * Writes a defense effect's physical and magical buffs, rounded to whole numbers, into their
 * placeholders; a buff that rounds to zero leaves its placeholder unreplaced, e.g. 0.4 rounds to
 * 0.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionDefense : CreatureActionDescription {

	public DefenseEffect effect;

	public string templatePhys;
	public string templateMag;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		int defPhys = Mathf.RoundToInt(effect.physicalDefenseBuff);
		int defMag = Mathf.RoundToInt(effect.magicalDefenseBuff);
		if (defPhys != 0 && !string.IsNullOrEmpty(templatePhys)) {
			description = description.Replace(templatePhys, defPhys.ToString());
		}
		if (defMag != 0 && !string.IsNullOrEmpty(templateMag)) {
			description = description.Replace(templateMag, defMag.ToString());
		}
		return description;
	}
}
