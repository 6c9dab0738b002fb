/*
 * Builds two range texts from the teleport action's per-level lvls array, and optionally the first
 * and last entries of level 0. The level is clamped into range first, so an out-of-range level
 * reads the nearest entry.
 */
using System;
using UnityEngine;

public class SpellDescriptionTeleport : SpellDescription
{
	public ActionTargetingProximityCreature actionTeleport;

	public string tripleCell;

	public string doubleCell;

	public int minLevel;

	public int maxLevel;

	public string cells0;

	public string cells1;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (actionTeleport == null || actionTeleport.levels == null)
		{
			return description;
		}
		level = Mathf.Clamp(level, 0, actionTeleport.levels.Length - 1);
		int num = 0;
		// num becomes one past the last index whose entry equals 3, or stays 0 if no entry does.
		for (int num2 = actionTeleport.levels[level].lvls.Length - 1; num2 >= 0; num2--)
		{
			if (actionTeleport.levels[level].lvls[num2] == 3)
			{
				num = num2 + 1;
				break;
			}
		}
		// With lvls {3,3,2,2,2}, minLevel 1 and maxLevel 5, the last 3 is at index 1, so num is 2
		// and tripleCell becomes "1-2".
		if (num == minLevel)
		{
			description = description.Replace(tripleCell, minLevel.ToString());
		}
		else
		{
			description = description.Replace(tripleCell, string.Format("{0}-{1}", minLevel.ToString(), num.ToString()));
		}
		// In the same example, doubleCell becomes "3-5". It collapses to a single number only when
		// num+1 equals maxLevel.
		if (num + 1 == maxLevel)
		{
			description = description.Replace(doubleCell, maxLevel.ToString());
		}
		else
		{
			description = description.Replace(doubleCell, string.Format("{0}-{1}", (num + 1).ToString(), maxLevel.ToString()));
		}
		if (!string.IsNullOrEmpty(cells0) && !string.IsNullOrEmpty(cells1))
		{
			// Always reads from level 0 and ignores the clamped level.
			description = description.Replace(cells0, actionTeleport.levels[0].lvls[0].ToString());
			description = description.Replace(cells1, actionTeleport.levels[0].lvls[actionTeleport.levels[0].lvls.Length - 1].ToString());
		}
		return description;
	}
}
