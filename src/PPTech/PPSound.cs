using RalteNex;
using UnityEngine;

// A sound requested from PPSoundManager by its alias: loaded while requested, played by the engine.
public class PPSound
{
	public readonly string alias;
	internal AudioClip clip;
	internal int references;

	internal PPSound(string alias)
	{
		this.alias = alias;
	}

	public void Release()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(this);
	}
}
