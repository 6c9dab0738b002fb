/*
 * Bundles damage parameters, using Fix64 fixed-point values for the damage factor and defense
 * piercing.
 */
using FixMath.NET;

public struct DamageInput
{
	public ActionDamageType type;

	public int minValue;
	public int maxValue;

	public int criticalPercent;
	public Fix64 damageFactor;
	public Fix64 defensePiercing;

	public ActionDamageFlags flags;
}
