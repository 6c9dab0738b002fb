/// <summary>
/// States of a text input: Normal, Focused or Disabled.
/// </summary>
public enum TextInputState
{
	Normal,
	Focused,
	Disabled,
}
