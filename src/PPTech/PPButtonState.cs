namespace PPTech
{
	// The look a button is in; in the order of its state sprites (normal, pressed, disabled, hover).
	public enum PPButtonState
	{
		Normal = 1,
		Pressed,
		DownDisabled,
		Hover,
	}
}
