/*
 * Serializable physical and magical defense amounts for a spell level.
 */
using System;

[Serializable]
public struct SpellLevelDefenseValue
{
	public int physicalDefense;
	public int magicalDefense;
}
