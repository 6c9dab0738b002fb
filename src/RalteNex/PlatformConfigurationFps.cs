namespace RalteNex
{
	/// <summary>
	/// The frame rate the game asks for: the platform's own, or 60 while a battle plays sped up.
	/// </summary>
	public enum PlatformConfigurationFps
	{
		DEFAULT,
		FPS_60,
	}
}
