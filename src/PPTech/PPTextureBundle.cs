using RalteNex;
using UnityEngine;

namespace PPTech
{
	// A texture loaded on request through PPTextureManager: from Resources at `path` (the asset's
	// own name when empty), and unloaded when no longer required.
	public class PPTextureBundle : ScriptableObject
	{
		public string path;

		internal int batch;
		internal bool unloadRequired;

		public Texture2D texture { get; internal set; }

		public string resourcePath { get { return string.IsNullOrEmpty(path) ? name : path; } }

		public void Preload()
		{
			GlobalSingleton<PPTextureManager>.current.Request(this);
		}

		public void PreloadMaterial()
		{
			Preload();
		}

		public void RequireUnload()
		{
			unloadRequired = true;
		}
	}
}
