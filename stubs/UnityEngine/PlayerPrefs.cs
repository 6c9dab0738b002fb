// Engine stand-in (Unity is a host that can't be had here): PlayerPrefs, kept in PlayerPrefs.json in the
// player's data folder (Application.persistentDataPath). Read on first use; written by Save and when the
// stand-in restarts (EngineHost.Reset), as Unity writes them on quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_Store;
		static bool s_Dirty;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Prefs
		{
			get
			{
				if (s_Store == null)
					s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return s_Store;
			}
		}

		static void Remove(string key)
		{
			s_Dirty |= Prefs.ints.Remove(key) | Prefs.floats.Remove(key) | Prefs.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; s_Dirty = true; }
		public static void SetFloat(string key, float value) { Remove(key); Prefs.floats[key] = value; s_Dirty = true; }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value; s_Dirty = true; }

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Prefs.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Prefs.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Prefs.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key); }

		public static void DeleteKey(string key) { Remove(key); }

		public static void DeleteAll()
		{
			s_Store = new Store();
			s_Dirty = true;
		}

		public static void Save()
		{
			if (s_Store == null || !s_Dirty) return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store));
			s_Dirty = false;
		}

		// Writes what is pending and forgets the values, so the next use reads the file again.
		internal static void Forget()
		{
			Save();
			s_Store = null;
		}
	}
}
