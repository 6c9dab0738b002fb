/*
 * Bit flags that classify creature stack effects and can be combined with bitwise OR.
 */
using System;

[Flags]
public enum CreatureStackEffectType
{
	None            = 0,
	Mechanics       = 1 << 0,
	MechanicsHighlighted = 1 << 1,
	NotCasted       = 1 << 2,
	Casted          = 1 << 3,

	/// <summary>
	/// All sets bits 0 through 3, so its value is 1+2+4+8 = 15.
	/// </summary>
	All = Mechanics | MechanicsHighlighted | NotCasted | Casted,
}
