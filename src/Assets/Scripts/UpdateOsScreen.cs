using PPTech;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// The update_os scene: tells that the device's system is too old, once; going on starts the loader again.
	/// </summary>
	public class UpdateOsScreen : MonoBehaviour
	{
		public PPButtonBase continueButton;

		private void Start()
		{
			continueButton.Tap = b =>
			{
				PlayerPrefs.SetInt("InformOSUpdate", 1);
				PlayerPrefs.Save();
				Loader.LoadLevel("loader");
			};
			Loader.FinishLoading().Hide();
		}
	}
}
