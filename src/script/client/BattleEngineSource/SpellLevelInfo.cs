/*
 * Serializable spell level entry with its minimum level and cost.
 */
using System;

[Serializable]
public struct SpellLevelInfo
{
	public int minLevel;
	public int cost;
}
