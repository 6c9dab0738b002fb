using RalteNex;

namespace BravelandOnline
{
	// The settings popup; OpenSupport opens the game's support page (the config's supportUrl).
	public class SettingsPopup : Popup
	{
		public static void OpenSupport()
		{
			PlatformUtilities.OpenUrl(GameConfig.supportUrl);
		}
	}
}
