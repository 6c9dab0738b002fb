/*
 * Serializable pair of integers for spell healing: a base value and a per-level value.
 */
using System;

[Serializable]
public struct SpellLevelHealValue
{
	public int baseValue;
	public int perLevelValue;
}
