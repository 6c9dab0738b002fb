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
		static Dictionary<string, int> s_Ints;
		static bool s_Dirty;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, int> Ints
		{
			get
			{
				if (s_Ints == null)
					s_Ints = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
				return s_Ints;
			}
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

		public static bool HasKey(string key) { return Ints.ContainsKey(key); }

		public static void DeleteKey(string key) { s_Dirty |= Ints.Remove(key); }

		public static void Save()
		{
			if (s_Ints == null || !s_Dirty) return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Ints));
			s_Dirty = false;
		}

		// Writes what is pending and forgets the values, so the next use reads the file again.
		internal static void Forget()
		{
			Save();
			s_Ints = null;
		}
	}
}
