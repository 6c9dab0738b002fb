using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// The game's strings in the player's language. The languages are those of the configuration asset
	/// (Resources/Configuration/PPLocalizationConfiguration); the system language is used when it is one of them,
	/// else the first. Each language's strings are the text asset Resources/Localization/&lt;code&gt;: one
	/// "Key=Value" a line, "\n" in a value for a line break, lines starting with # ignored.
	/// A key with no string shows the key.
	/// </summary>
	public static class Localization
	{
		const string ConfigurationPath = "Configuration/PPLocalizationConfiguration";
		const string StringsPath = "Localization/";

		static LocalizationInfo[] s_locales;
		static SystemLanguage s_currentLocale;
		static Dictionary<string, string> s_messages;

		public static SystemLanguage currentLocale
		{
			get
			{
				Load();
				return s_currentLocale;
			}
		}

		public static string GetMessage(string key)
		{
			string message;
			return TryGetMessage(key, out message) ? message : key;
		}

		public static string GetMessageFormat(string key, params object[] args)
		{
			return string.Format(GetMessage(key), args);
		}

		public static bool TryGetMessage(string key, out string message)
		{
			Load();
			message = null;
			return key != null && s_messages.TryGetValue(key, out message);
		}

		public static string Localize(this string key)
		{
			return GetMessage(key);
		}

		/// <summary>The code of a configured language (its strings' file and flag sprite), or null.</summary>
		public static string GetLocaleCode(SystemLanguage language)
		{
			var info = FindLocale(language);
			return info != null ? info.code : null;
		}

		/// <summary>The name of a configured language in that language, or null.</summary>
		public static string GetLocaleName(SystemLanguage language)
		{
			var info = FindLocale(language);
			return info != null ? info.title : null;
		}

		static LocalizationInfo FindLocale(SystemLanguage language)
		{
			Load();
			foreach (var info in s_locales)
			{
				if (info.language == language)
				{
					return info;
				}
			}
			return null;
		}

		static void Load()
		{
			if (s_messages != null)
			{
				return;
			}
			var configuration = Resources.Load<LocalizationConfiguration>(ConfigurationPath);
			s_locales = configuration != null && configuration.locales != null ? configuration.locales : new LocalizationInfo[0];
			s_messages = new Dictionary<string, string>();
			var locale = FindLocale(Application.systemLanguage) ?? (s_locales.Length > 0 ? s_locales[0] : null);
			if (locale == null)
			{
				s_currentLocale = Application.systemLanguage;
				return;
			}
			s_currentLocale = locale.language;
			var strings = Resources.Load<TextAsset>(StringsPath + locale.code);
			if (strings == null)
			{
				return;
			}
			foreach (string line in strings.text.Split('\n'))
			{
				int separator = line.IndexOf('=');
				if (separator <= 0 || line[0] == '#')
				{
					continue;
				}
				s_messages[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
			}
		}
	}
}
