/*
 * Writes the demon buff's level bounds into the level placeholder, as one number when minimum and
 * maximum match and as a range such as "2-4" otherwise.
 */
using UnityEngine;

public class CreatureActionDescriptionDemon : CreatureActionDescription {

	public ActionBuffDemon buff;

	public string templateLevel;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!buff) return description;

		if (!string.IsNullOrEmpty(templateLevel)) {
			if (buff.minLevel == buff.maxLevel) {
				description = description.Replace(
					templateLevel, buff.minLevel.ToString());
			} else {
				description = description.Replace(
					templateLevel, string.Format("{0}-{1}", buff.minLevel, buff.maxLevel));
			}
		}
		return description;
	}

}
