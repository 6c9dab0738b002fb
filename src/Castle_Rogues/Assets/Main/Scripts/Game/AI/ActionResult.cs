/// <summary>
/// Action outcome; None, the zero default, means no miss or evasion.
/// </summary>
public enum ActionResult
{
	None,
	Miss,
	Evasion
}
