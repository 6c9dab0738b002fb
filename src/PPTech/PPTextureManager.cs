using RalteNex;
using System.Collections.Generic;
using PPTech;
using UnityEngine;

// Loads requested textures on the next frame and unloads those that the current batch (the
// current screen) no longer requested, or whose unload was required.
public class PPTextureManager : GlobalSingleton<PPTextureManager>
{
	readonly List<PPTextureBundle> _queue = new List<PPTextureBundle>();
	readonly List<PPTextureBundle> _loaded = new List<PPTextureBundle>();
	int _batch;

	public bool isLoading { get { return _queue.Count > 0; } }

	public void Request(PPTextureBundle bundle)
	{
		bundle.batch = _batch;
		bundle.unloadRequired = false;
		if (bundle.texture || _queue.Contains(bundle))
			return;
		_queue.Add(bundle);
		PPFrameHook.Add(LoadQueued);
	}

	void LoadQueued()
	{
		for (int i = 0; i < _queue.Count; i++)
		{
			var bundle = _queue[i];
			if (!bundle)
				continue;
			bundle.texture = Resources.Load<Texture2D>(bundle.resourcePath);
			_loaded.Add(bundle);
		}
		_queue.Clear();
	}

	public void IncrementBatch()
	{
		_batch++;
	}

	public void UnloadUnusedTextures()
	{
		for (int i = _loaded.Count - 1; i >= 0; i--)
		{
			var bundle = _loaded[i];
			if (bundle && bundle.batch == _batch && !bundle.unloadRequired)
				continue;
			if (bundle)
				bundle.texture = null;
			_loaded.RemoveAt(i);
		}
	}
}
