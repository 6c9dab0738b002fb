/*
 * Serializable pair of integers for spell damage: a base value and a per-level value.
 */
using System;

[Serializable]
public struct SpellLevelDamageValue
{
	public int baseValue;
	public int perLevelValue;
}
