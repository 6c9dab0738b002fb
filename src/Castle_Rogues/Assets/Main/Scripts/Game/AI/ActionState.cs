/// <summary>
/// Wraps an ActionResult; a default instance holds ActionResult.None.
/// </summary>
public struct ActionState
{
	public ActionResult result;
}
