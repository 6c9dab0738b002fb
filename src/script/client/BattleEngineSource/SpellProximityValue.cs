/*
 * Serializable wrapper around the integer array lvls.
 */
using System;

[Serializable]
public struct SpellProximityValue
{
	public int[] lvls;
}
