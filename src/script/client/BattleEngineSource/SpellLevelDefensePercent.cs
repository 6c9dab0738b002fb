/*
 * Serializable physical and magical defense percentages for a spell level.
 */
using System;

[Serializable]
public struct SpellLevelDefensePercent
{
	public int physicalDefense;
	public int magicalDefense;
}
