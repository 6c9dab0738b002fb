// Engine stand-in (Unity is a host that can't be had here): the device as the game sees it. Application
// (persistentDataPath is the player's data folder), Screen, QualitySettings and device calls keep plain values.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Values come from the host PC and fixed numbers rather than from a device: a 1920 by 1080
	/// display, the PC's UI culture and a local data folder.
	/// </summary>
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
	}

	public static class Application
	{
		internal static string s_DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BravelandOnline");

		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(s_DataPath); return s_DataPath; }
		}

		public static string version { get { return EngineHost.version; } }

		public static int targetFrameRate { get; set; } = -1;

		public static SystemLanguage systemLanguage
		{
			get
			{
				// Only these twelve UI-culture codes are told apart; every other language, Dutch
				// or Swedish included, reads as English, where Unity reports the language itself
				// or Unknown.
				switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
					case "ru": return SystemLanguage.Russian;
					case "de": return SystemLanguage.German;
					case "fr": return SystemLanguage.French;
					case "es": return SystemLanguage.Spanish;
					case "it": return SystemLanguage.Italian;
					case "pt": return SystemLanguage.Portuguese;
					case "uk": return SystemLanguage.Ukrainian;
					case "zh": return SystemLanguage.Chinese;
					case "ja": return SystemLanguage.Japanese;
					case "ko": return SystemLanguage.Korean;
					case "tr": return SystemLanguage.Turkish;
					case "pl": return SystemLanguage.Polish;
					default: return SystemLanguage.English;
				}
			}
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		internal static int s_Width = 1280, s_Height = 720, s_RefreshRate = 60, s_DisplayWidth = 1920, s_DisplayHeight = 1080;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		// In full screen the screen runs at the resolution set; in a window, at the display's own.
		public static Resolution currentResolution
		{
			get
			{
				return fullScreen ? new Resolution { width = s_Width, height = s_Height, refreshRate = s_RefreshRate }
					: new Resolution { width = s_DisplayWidth, height = s_DisplayHeight, refreshRate = 60 };
			}
		}

		public static Resolution[] resolutions
		{
			get
			{
				var list = new System.Collections.Generic.List<Resolution>();
				foreach (var h in new[] { 480, 600, 720, 768, 900, 1080, 1200, 1440, 2160 })
				{
					int w = h * s_DisplayWidth / s_DisplayHeight;
					if (h <= s_DisplayHeight) list.Add(new Resolution { width = w, height = h, refreshRate = 60 });
				}
				return list.ToArray();
			}
		}

		internal static void Reset()
		{
			SetResolution(1280, 720, true, 60);
			sleepTimeout = SleepTimeout.SystemSetting;
			QualitySettings.vSyncCount = 1;
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			s_Width = width;
			s_Height = height;
			// A rate of 0 becomes 60 here; Unity takes 0 as the highest rate the monitor supports.
			s_RefreshRate = preferredRefreshRate == 0 ? 60 : preferredRefreshRate;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	// The Java side of the device as plain values: static int fields by class and name.
	public static class AndroidJNI
	{
		static readonly System.Collections.Generic.List<string> s_Handles = new System.Collections.Generic.List<string> { null };
		/// <summary>
		/// SDK_INT is a fixed 28 here, not the running device's API level.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<string, int> s_StaticInts = new System.Collections.Generic.Dictionary<string, int>
		{
			{ "android/os/Build$VERSION.SDK_INT", 28 },
		};

		static IntPtr Handle(string key)
		{
			int i = s_Handles.IndexOf(key);
			if (i < 0) { i = s_Handles.Count; s_Handles.Add(key); }
			return new IntPtr(i);
		}

		public static IntPtr FindClass(string name)
		{
			foreach (var k in s_StaticInts.Keys)
				if (k.StartsWith(name + ".")) return Handle(name);
			return IntPtr.Zero;
		}

		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
		{
			var key = s_Handles[clazz.ToInt32()] + "." + name;
			return s_StaticInts.ContainsKey(key) ? Handle(key) : IntPtr.Zero;
		}

		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { return s_StaticInts[s_Handles[fieldID.ToInt32()]]; }
	}
}
