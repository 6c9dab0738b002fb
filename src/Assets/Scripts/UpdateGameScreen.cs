using PPTech;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Tells why the game can't go on (an update, maintenance, the server offline, too long offline) and leads on.
	/// </summary>
	public class UpdateGameScreen : MonoBehaviour
	{
		public static UpdateGameScreenStatus status;

		public PPTextMesh messageLabel;
		public PPButtonBase updateButton;
		public PPButtonBase retryButton;

		private void Start()
		{
			messageLabel.text = Localization.GetMessage("UpdateGameScreen." + status);
			updateButton.gameObject.SetActive(status == UpdateGameScreenStatus.UpdateAvailable);
			retryButton.gameObject.SetActive(status != UpdateGameScreenStatus.UpdateAvailable);
			updateButton.Tap = b => LaunchUpdate();
			retryButton.Tap = b => Loader.LoadLevel(status == UpdateGameScreenStatus.ExceededOffline ? "lobby" : "loader");
			Loader.FinishLoading().Hide();
		}

		public static void LaunchUpdate()
		{
			if (!PlatformUtilities.OpenUrl("market://details?id=" + GameConfig.appId))
				PlatformUtilities.OpenUrl("https://play.google.com/store/apps/details?id=" + GameConfig.appId);
		}
	}
}
