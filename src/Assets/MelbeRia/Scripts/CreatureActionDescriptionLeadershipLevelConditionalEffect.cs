/*
 * Fills the builder's level bounds, as one number or a min-max range, and its leadership
 * coefficient scaled by stack size into the description.
 */
using RalteNex;
using System;
using UnityEngine;

public class CreatureActionDescriptionLeadershipLevelConditionalEffect : CreatureActionDescription {

	public LeadershipLevelConditionalEffectBuilder builder;

	public string templateLevel;
    public string templateLeadership;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!builder) return description;

		if (!string.IsNullOrEmpty(templateLevel)) {
			if (builder.minLevel == builder.maxLevel) {
				description = description.Replace(
					templateLevel, builder.minLevel.ToString());
			} else {
				description = description.Replace(
					templateLevel, 
					string.Format("{0}-{1}", builder.minLevel, builder.maxLevel));
			}
		}

        // Without a stack one unit is assumed, so the bare coefficient is shown; a coefficient of
        // 5 on 4 units prints 20.
        int count = stack ? stack.count : 1;
        if (!string.IsNullOrEmpty(templateLeadership))
        {
                description = description.Replace(
                    templateLeadership, (builder.leadershipCoef * count).ToString());
        }

        return description;
	}
}
