/*
 * Bit flags for creature stack effects: None is zero and CantMove is bit 0.
 */
using System;

[Flags]
public enum CreatureStackEffectFlags
{
	None     = 0,
	CantMove = 1 << 0,
}
