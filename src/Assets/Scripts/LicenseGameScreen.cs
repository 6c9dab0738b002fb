/*
 * Waits for the player and texture loading, then either runs a Google Play license check or goes
 * straight to battle_start. The check's callback and a 15-second timeout race each other, and
 * _callbackInvoked lets only the first one act, so a callback arriving after the timeout is
 * ignored. A failed check or a timeout shows a no-connection alert that returns to the lobby.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

using RalteNex;
using RalteNex.GooglePlay;
using BravelandOnline.Core;

namespace BravelandOnline {
	public class LicenseGameScreen : SingletonBehaviour<LicenseGameScreen> {
		public PPBackgroundArea background;
		public PPTextMesh versionLabel;

		private Loader _loader;
		private bool _callbackInvoked;

		private IEnumerator Start() {
			versionLabel.text = GameConfig.GetVersionString();
			_loader = Loader.FinishLoading();
			ConfigureBackground(GetComponent<Camera>().orthographicSize);
			while (!Player.current.isLoaded) yield return null;
			yield return null;
			while (PPTextureManager.current.isLoading) yield return null;
			if (GameConfig.needCheckLicense) {
				GooglePlayLicensingManager.current.CheckLicense(OnLicenseCheck);
				StartCoroutine(LicenseCheckTimeoutCoroutine());
			} else {
				SceneManager.LoadScene("battle_start");
			}
		}

		private void OnLicenseCheck(bool result) {
			if (_callbackInvoked) return;
			_callbackInvoked = true;
			if (result) {
				SceneManager.LoadScene("battle_start");
			} else {
				_loader.Hide();
				AlertPopup.Create(Localization.GetMessage("NewGameScreen.NoConnect")).onClose = delegate(AlertPopup pop) {
					Loader.LoadLevel("lobby");
				};
			}
		}

		private IEnumerator LicenseCheckTimeoutCoroutine() {
			yield return new WaitForSeconds(15f);
			if (_callbackInvoked) yield break;
			_callbackInvoked = true;
			AlertPopup.Create(Localization.GetMessage("NewGameScreen.NoConnect")).onClose = delegate(AlertPopup pop) {
				Loader.LoadLevel("lobby");
			};
		}

		private void ConfigureBackground(float newSize) {
			var aspect = GetComponent<Camera>().aspect;
			var size = background.size;
			var oldAspect = size.x / size.y;
			// The background covers the camera view plus one unit on each side, and the UV rect
			// crops the texture to keep its aspect. For example, a 2:1 texture on a 1.5 aspect
			// camera gets f = 0.75 and samples x from 0.125 to 0.875.
			var height = newSize * 2f + 2f;
			var width = aspect * newSize * 2f + 2f;
			if (aspect > oldAspect) {
				var f = oldAspect / aspect;
				background.uvArea = new Rect(0f, 0.5f * (1f - f), 1f, f);
			} else {
				var f = aspect / oldAspect;
				background.uvArea = new Rect(0.5f * (1f - f), 0f, f, 1f);
			}
			background.backgroundSize = new Vector2(width, height);
		}
	}
}
