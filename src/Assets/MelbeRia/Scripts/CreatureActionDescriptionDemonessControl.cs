/*
 * Fills the demoness control description with four values: leadership scaled by stack size, the
 * level span, the maximum level and the action range.
 */
using UnityEngine;

public class CreatureActionDescriptionDemonessControl : CreatureActionDescription {

	public ActionTargetingBuffDemonessControl control;

	public string template;
	public string levels;
    public string max_levels;
	public string range;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// The leadership placeholder is required; without it no other placeholder is replaced
		// either.
		if (control == null || string.IsNullOrEmpty(template)) return description;

		int stackCount = stack ? stack.count : 1;
		// E.g. a leadershipUnit of 10 on 3 units prints 30.
		description = description.Replace(
			template, (stackCount*control.leadershipUnit).ToString());
		if (!string.IsNullOrEmpty(levels)) {
			// The span starts at 1, so a maximum level of 4 prints "1-4".
			description = description.Replace(
				levels, string.Format(
					"1-{0}", control.maxLevel));
		}
        if (!string.IsNullOrEmpty(max_levels))
        {
            description = description.Replace(
                max_levels, string.Format(
                    "{0}", control.maxLevel));
        }
        if (!string.IsNullOrEmpty(range))
        {
            description = description.Replace(
                range, string.Format(
                    "{0}", control.range));
        }
        return description;
	}

}
