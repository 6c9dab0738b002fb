// Engine stand-in (Unity is a host that can't be had here): PlayerPrefs, kept in PlayerPrefs.json (whole numbers),
// PlayerPrefs.floats.json and PlayerPrefs.strings.json (texts) in the player's data folder (Application.persistentDataPath). Read on first use; written by Save and when the
// stand-in restarts (EngineHost.Reset), as Unity writes them on quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> s_Ints;
		static Dictionary<string, float> s_Floats;
		static Dictionary<string, string> s_Strings;
		static bool s_Dirty;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static string FloatsPath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.floats.json"); } }
		static string StringsPath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.strings.json"); } }

		static Dictionary<string, int> Ints
		{
			get
			{
				if (s_Ints == null)
					s_Ints = Read<int>(FilePath);
				return s_Ints;
			}
		}

		static Dictionary<string, float> Floats
		{
			get
			{
				if (s_Floats == null)
					s_Floats = Read<float>(FloatsPath);
				return s_Floats;
			}
		}

		static Dictionary<string, string> Strings
		{
			get
			{
				if (s_Strings == null)
					s_Strings = Read<string>(StringsPath);
				return s_Strings;
			}
		}

		static Dictionary<string, T> Read<T>(string path)
		{
			return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, T>>(File.ReadAllText(path)) : new Dictionary<string, T>();
		}

		public static void SetInt(string key, int value)
		{
			Ints[key] = value;
			s_Dirty = true;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Floats[key] = value;
			s_Dirty = true;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Strings[key] = value;
			s_Dirty = true;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key) { return Ints.ContainsKey(key) || Floats.ContainsKey(key) || Strings.ContainsKey(key); }

		public static void DeleteKey(string key) { s_Dirty |= Ints.Remove(key) | Floats.Remove(key) | Strings.Remove(key); }

		public static void Save()
		{
			if (!s_Dirty) return;
			if (s_Ints != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Ints));
			if (s_Floats != null) File.WriteAllText(FloatsPath, JsonSerializer.Serialize(s_Floats));
			if (s_Strings != null) File.WriteAllText(StringsPath, JsonSerializer.Serialize(s_Strings));
			s_Dirty = false;
		}

		// Writes what is pending and forgets the values, so the next use reads the file again.
		internal static void Forget()
		{
			Save();
			s_Ints = null;
			s_Floats = null;
			s_Strings = null;
		}
	}
}
