/*
 * Describes an action's damage in Fix64 fixed point; average is the midpoint of the range.
 */
using FixMath.NET;

public struct DamageData
{
    public bool hasDamage;
    public ActionDamageType type;
    public Fix64 minValue;
    public Fix64 maxValue;
    public int criticalPercent;
    public ActionDamageFlags flags;

    public Fix64 average
    {
        get
        {
            // Min 10 and max 20 give 10 * 0.5 + 10 = 15.
            Fix64 half = (Fix64)1L / (Fix64)2L;
            return (maxValue - minValue) * half + minValue;
        }
    }
}
