/*
 * Selects serverId through GameConfig.SetServer, and tells the player to reload the app only when
 * that call returns true.
 */
using UnityEngine;
using PPTech;
using RalteNex;

namespace BravelandOnline {
	public class DeveloperServerButton : MonoBehaviour {
		public string serverId;

		public void OnTap() {
			if(GameConfig.SetServer(serverId)) {
				AlertPopup.Create(Localization.GetMessage("DeveloperServerButton.ReloadApp"));
			}
		}
	}
}
