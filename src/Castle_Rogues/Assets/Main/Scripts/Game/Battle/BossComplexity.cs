/// <summary>
/// Boss difficulty levels
/// </summary>
public enum BossComplexity
{
    /// <summary>
    /// Unknown is -1, which leaves Easy at 0 as the default.
    /// </summary>
    Unknown = -1,
    Easy,
    Mid,
    Hard
}
