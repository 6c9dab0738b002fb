/// <summary>
/// Picks none or one of two extra parameters, valued 0 to 2.
/// </summary>
public enum ActionExtraParameter
{
    None = 0,
    Extra1 = 1,
    Extra2 = 2
}
