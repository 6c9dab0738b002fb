/*
 * Settings popup for a Facebook-registered player. The provider is looked up once on configure
 * from the player's cached register type. Both group buttons do nothing when it is not an
 * FBRegisterProvider. The profile button closes the popup and loads the lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using BravelandOnline.Core;
using PPTech;

namespace BravelandOnline {
	public class FBSettingsPopup : Popup {
		[SerializeField]
		private PPButtonBase _closeButton;
		[SerializeField]
		private PPButtonBase _profileButton;
		[SerializeField]
		private PPButtonBase _gameGroupButton;
		[SerializeField]
		private PPButtonBase _gamesGroupButton;

		protected override void OnConfigure() {
			// The cast yields null for any other provider type, which the group button handlers
			// check.
			var provider = RegisterProvider.GetRegisterProvider(Core.Player.current.cache.registerType) as FBRegisterProvider;

            _closeButton.Tap = CloseHandler;
			_profileButton.Tap = (b) => { Close(); Loader.LoadLevel("lobby"); };
			_gameGroupButton.Tap = (b) => { if (provider != null) provider.JoinGameGroup(); };
			_gamesGroupButton.Tap = (b) => { if (provider != null) provider.JoinPlatformGroup(); };
		}
	}
}
