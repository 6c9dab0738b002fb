/*
 * Opens the dev_tools scene after repeated taps. The handler is attached only when a developer
 * server id is saved or the developer flag is set, and both prefs are checked again on each
 * qualifying tap. The fifth tap, and every tap after it, loads the scene.
 */
using UnityEngine;
using PPTech;

namespace BravelandOnline {
	public class DeveloperModeButton : MonoBehaviour {
		private int taps = 0;

		private void Start() {
			if(!PlayerPrefs.HasKey("Developer.ServerId") && PlayerPrefs.GetInt("Developer.Enabled", 0) == 0) {
				return;
			}
			var button = GetComponent<PPButtonBase>();
			if (button) {
				button.Tap = OnTap;
			}
		}

		private void OnTap(PPButtonBase obj) {
			// The count stops at 5, so it cannot overflow.
			if(taps < 5)
				taps++;

			if(taps < 5) {
				return;
			}

			if (!PlayerPrefs.HasKey("Developer.ServerId") && PlayerPrefs.GetInt("Developer.Enabled", 0) == 0) {
				return;
			}

			Loader.LoadLevel("dev_tools");
		}
	}
}
