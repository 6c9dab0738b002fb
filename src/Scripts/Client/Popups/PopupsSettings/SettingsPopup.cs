using RalteNex;

namespace BravelandOnline
{
	// The settings popup: the player's account, display, volume, credits and help; the language, legal information
	// and developer buttons on it are widgets of their own. OpenSupport opens the game's support page (the config's
	// supportUrl).
	public class SettingsPopup : Popup
	{
		public PPButtonBase closeButton;
		public PPButtonBase socialButton;
		public PPButtonBase displayButton;
		public PPButtonBase volumeButton;
		public PPButtonBase creditsButton;
		public PPButtonBase helpButton;
		public SocialPopup socialPopupPrototype;
		public SettingsDisplayPopup displayPopupPrototype;
		public SettingsVolumePopup volumePopupPrototype;
		public ReferencePopup helpPopupPrototype;

		protected override void OnConfigure()
		{
			closeButton.Tap = CloseHandler;
			socialButton.Tap = b => Spawn(socialPopupPrototype);
			displayButton.Tap = b => Spawn(displayPopupPrototype);
			volumeButton.Tap = b => Spawn(volumePopupPrototype);
			creditsButton.Tap = b => CreditsPopupBase.Create();
			helpButton.Tap = b => Spawn(helpPopupPrototype);
		}

		public static void OpenSupport()
		{
			PlatformUtilities.OpenUrl(GameConfig.supportUrl);
		}
	}
}
