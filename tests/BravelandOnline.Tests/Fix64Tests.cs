using FixMath.NET;
using Xunit;

public class Fix64Tests
{
    // CreatureStack.CalculateDamageData and the roll after it, step by step, with DamageData's own average.
    [Fact]
    public void DamageOfABattleComesOutToTheSameBits()
    {
        var piercing = (Fix64)25 / (Fix64)100;
        int defence = (int)Fix64.Round((Fix64)10 * (Fix64.One - piercing));
        Assert.Equal(8, defence);
        var division = Fix64.Max(Fix64.One - (Fix64)75 / (Fix64)100, Fix64.One - (Fix64)defence * Fix64.One / (Fix64)100);
        var data = new DamageData { minValue = (Fix64)20 * division * Fix64.One, maxValue = (Fix64)30 * division * Fix64.One };

        Assert.Equal(18.400000003166497, (double)data.minValue);
        Assert.Equal(23.00000000395812, (double)data.average);
        var roll = (data.maxValue - data.minValue) * (Fix64)0.5f + data.minValue;
        Assert.Equal(34, (int)Fix64.Floor(roll * (Fix64.One + (Fix64)50 / 100)));
    }

    [Fact]
    public void RoundingAndComparisons()
    {
        Fix64 Half(int n) => (Fix64)n / (Fix64)2;
        Assert.Equal(new[] { 2, 4, -2, 1 }, new[] { (int)Fix64.Round(Half(5)), (int)Fix64.Round(Half(7)), (int)Fix64.Round(Half(-5)), (int)Fix64.Round((Fix64)0.75f) });
        Assert.Equal(new[] { -1, 2, 2, -2 }, new[] { (int)Fix64.Floor(-Half(1)), (int)Fix64.Ceiling((Fix64)1.25f), (int)Fix64.Ceiling((Fix64)2L), (int)Half(-3) });
        Assert.True(Fix64.One / (Fix64)3 * (Fix64)3 < Fix64.One);
        Assert.True(-Fix64.One < Fix64.Zero && Half(1) >= Fix64.Zero && Half(2) == Fix64.One);
        Assert.Equal(Half(1), Fix64.Min(Fix64.One, Half(1)));
        Assert.Equal(1.5f, (float)(Fix64.One + Half(1)));
        Assert.Equal(3L, (long)((Fix64)7L / (Fix64)2L));
    }
}
