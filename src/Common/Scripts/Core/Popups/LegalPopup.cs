/*
 * Legal information popup whose buttons close it, open the rules or EULA address from GameConfig
 * through PlatformUtilities.OpenUrl, or open support through SettingsPopup.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class LegalPopup : Popup
	{
		[SerializeField]
		private PPButtonBase _closeButton;

		[SerializeField]
		private PPButtonBase _rulesButton;

		[SerializeField]
		private PPButtonBase _eulaButton;

		[SerializeField]
		private PPButtonBase _supportButton;

		protected override void OnConfigure()
		{
			_closeButton.Tap = CloseHandler;
			_rulesButton.Tap = delegate {
				RalteNex.PlatformUtilities.OpenUrl(GameConfig.rulesUrl);
			};
			_eulaButton.Tap = delegate {
				RalteNex.PlatformUtilities.OpenUrl(GameConfig.eulaUrl);
			};
			_supportButton.Tap = delegate {
				SettingsPopup.OpenSupport();
			};
		}
	}
}
