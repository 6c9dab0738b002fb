// Engine stand-in (Unity is a host that can't be had here): scenes. The host registers the scene table
// (EngineHost.RegisterScene); its order gives the build indexes. LoadScene takes effect at the end of the
// frame: every object not kept by DontDestroyOnLoad is destroyed, then the scene's builder makes the new one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name, int buildIndex) : this()
		{
			this.name = name;
			this.buildIndex = buildIndex;
		}

		public string name { get; private set; }
		public int buildIndex { get; private set; }
	}

	public static class SceneManager
	{
		internal static readonly List<KeyValuePair<string, Action>> s_Table = new List<KeyValuePair<string, Action>>();
		internal static string s_Loading;
		static Scene s_Active;
		static KeyValuePair<string, int>? s_Pending;

		public static Scene GetActiveScene() { return s_Active; }

		internal static void Register(string pattern, Action build)
		{
			int i = s_Table.FindIndex(e => e.Key == pattern);
			var entry = new KeyValuePair<string, Action>(pattern, build);
			if (i < 0) s_Table.Add(entry);
			else s_Table[i] = entry;
		}

		static int Find(string name)
		{
			int i = s_Table.FindIndex(e => e.Key == name);
			return i >= 0 ? i : s_Table.FindIndex(e => e.Key.EndsWith("*") && name.StartsWith(e.Key.Substring(0, e.Key.Length - 1), StringComparison.Ordinal));
		}

		public static void LoadScene(string sceneName)
		{
			int i = Find(sceneName);
			if (i < 0)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			s_Pending = new KeyValuePair<string, int>(sceneName, i);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Table.Count || s_Table[sceneBuildIndex].Key.EndsWith("*"))
			{
				Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + sceneBuildIndex);
				return;
			}
			s_Pending = new KeyValuePair<string, int>(s_Table[sceneBuildIndex].Key, sceneBuildIndex);
		}

		internal static void LoadPending()
		{
			if (s_Pending == null) return;
			var scene = s_Pending.Value;
			s_Pending = null;
			foreach (var go in EngineHost.s_GameObjects.ToArray())
				if (go.alive && go.transform.parent == null && !go.m_Kept) EngineHost.DestroyNow(go);
			s_Active = new Scene(scene.Key, scene.Value);
			s_Loading = scene.Key;
			try
			{
				s_Table[scene.Value].Value();
			}
			finally
			{
				s_Loading = null;
			}
		}

		// A world of its own: the scene table too is the next host's to register.
		internal static void Reset()
		{
			s_Table.Clear();
			s_Pending = null;
			s_Active = default(Scene);
		}
	}
}
