/// <summary>
/// Answer of a prompt popup: Yes, No, or Unknown as the zero default.
/// </summary>
public enum PromptPopupResult
{
	Unknown,
	Yes,
	No,
}
