/*
 * Pairs damage placeholders with damage entries by index and scales them by stack size, as the
 * plain lightning bolt description does. It also writes the number of damage entries and the
 * percentage by which the second hit's maximum falls below the first.
 */
using UnityEngine;

public class CreatureActionDescriptionLightningBoltHammerman : CreatureActionDescription {

	public ActionLightningBolt action;
	public string radius;

	public string[] damage;
	public string damageSize;

    public string percent;
    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
    {
		if (action == null) return description;

		int stackCount = stack ? stack.count : 1;
		int damageCount = System.Math.Min(damage.Length, action.damage.Length);
		for (int i = 0; i < damageCount; i++) {
			if (!string.IsNullOrEmpty(damage[i])) {
				if (action.damage[i].minValue == action.damage[i].maxValue) {
					description = description.Replace(
						damage[i], (action.damage[i].minValue* stackCount).ToString());
				} else {
					description = description.Replace(
						damage[i], 
						string.Format("{0}-{1}", action.damage[i].minValue * stackCount, action.damage[i].maxValue * stackCount));
				}
			}
		}
		if (!string.IsNullOrEmpty(radius)) {
			description = description.Replace(
				radius, 
				action.radius.ToString());
		}

		// damageSize receives the count of damage entries, e.g. 3 for three hits.
		if (!string.IsNullOrEmpty(damageSize)) {
			description = description.Replace(
				damageSize, action.damage.Length.ToString());
		}

        if (!string.IsNullOrEmpty(percent))
        {
            var per = 0f;
            if(action.damage.Length >= 2)
            {
                // E.g. maxima of 10 and 6 give 100 - 60 = 40; with fewer than two entries 0 is
                // shown.
                per = 100 - (action.damage[1].maxValue * 100) / action.damage[0].maxValue;
            }
            description = description.Replace(
                percent, per.ToString());
        }
        return description;
    }
}
