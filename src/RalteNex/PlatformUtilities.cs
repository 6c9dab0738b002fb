using System;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// What differs between the platforms the game runs on.
	/// </summary>
	public static class PlatformUtilities
	{
		const string PlatformCode = "android";

		/// <summary>The folder the game keeps its files in.</summary>
		public static string saveDataDirectory
		{
			get { return Application.persistentDataPath; }
		}

		/// <summary>
		/// Hands the address to the system to open; false when no application here opens it (store links such as
		/// market://). Here the address is printed to the log, and web addresses are the ones that open.
		/// </summary>
		public static bool OpenUrl(string url)
		{
			Debug.Log("OpenUrl " + url);
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>The platform's code in requests to the server: this client is the Android build.</summary>
		public static string GetPlatformCode()
		{
			return PlatformCode;
		}

		public static string GetVersion()
		{
			return Application.version;
		}
	}
}
