public enum ActionResult
{
	Apply,
	Miss,
	Evasion
}
