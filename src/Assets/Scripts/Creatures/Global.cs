using FixMath.NET;

public static class Global
{
    // Damage of a critical hit against a normal one.
    public static readonly Fix64 CriticalFactor = (Fix64)2;
}
