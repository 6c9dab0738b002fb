/// <summary>
/// Selects the FPS report format: Short, Detail or FpsOnly.
/// </summary>
public enum FpsReportMode
{
	Short,
	Detail,
	FpsOnly,
}
