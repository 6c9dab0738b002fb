/*
 * Serializable healing request that pairs a healing mode with an integer value.
 */
using System;

[Serializable]
public struct HealingInput
{
	public CreatureStackHealing mode;
	public int value;
}
