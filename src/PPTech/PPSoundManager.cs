/*
 * Keeps one PPSound per alias with a count of its requests: RequestSound makes and queues a new
 * one and registers LoadQueued with the frame hook, which loads the queued clips on the hook's
 * next Update, while PlaySound loads a missing clip at once. When the count falls to zero,
 * ReleaseSound forgets the alias and the clip, so a later request makes a fresh PPSound. Sounds
 * and music play through two separate AudioSources, each made on first use by Source.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

// Sounds by alias (Resources "Sounds/<alias>"), loaded on the next frame after the first request
// and unloaded at the last release; music (Resources "Music/<name>"); volumes kept in PlayerPrefs.
// Playing is the engine's: AudioSources on an object kept across scenes.
public class PPSoundManager : GlobalSingleton<PPSoundManager>
{
	const string SoundVolumeKey = "PPSoundManager.soundVolume";
	const string MusicVolumeKey = "PPSoundManager.musicVolume";

	readonly Dictionary<string, PPSound> _sounds = new Dictionary<string, PPSound>();
	readonly List<PPSound> _queue = new List<PPSound>();
	AudioSource _soundSource;
	AudioSource _musicSource;

	public bool isLoading { get { return _queue.Count > 0; } }

	public float soundVolume
	{
		get { return PlayerPrefs.GetFloat(SoundVolumeKey, 1f); }
		set { PlayerPrefs.SetFloat(SoundVolumeKey, Mathf.Clamp01(value)); }
	}

	public float musicVolumePersistent
	{
		get { return PlayerPrefs.GetFloat(MusicVolumeKey, 1f); }
		set
		{
			PlayerPrefs.SetFloat(MusicVolumeKey, Mathf.Clamp01(value));
			// Music that is already playing takes the new value at once.
			if (_musicSource)
				_musicSource.volume = musicVolumePersistent;
		}
	}

	public PPSound RequestSound(string alias)
	{
		if (string.IsNullOrEmpty(alias))
			return null;
		PPSound sound;
		if (!_sounds.TryGetValue(alias, out sound))
		{
			_sounds[alias] = sound = new PPSound(alias);
			_queue.Add(sound);
			PPFrameHook.Add(LoadQueued);
		}
		sound.references++;
		return sound;
	}

	// Loads the sound for the rest of the run.
	public void PreloadSound(string alias)
	{
		RequestSound(alias);
	}

	public void ReleaseSound(PPSound sound)
	{
		// Extra releases of a sound already at zero do nothing; otherwise the count drops, and
		// only the release that reaches zero unloads it. Example: two requests then three releases
		// go 2 to 1, then 0 (forgotten), then ignored.
		if (sound == null || sound.references == 0 || --sound.references > 0)
			return;
		_sounds.Remove(sound.alias);
		_queue.Remove(sound);
		sound.clip = null;
	}

	public void PlaySound(PPSound sound)
	{
		if (sound == null || sound.references == 0)
			return;
		if (!sound.clip)
			Load(sound);
		if (sound.clip)
			Source(ref _soundSource).PlayOneShot(sound.clip, soundVolume);
	}

	public void PlayMusic(string name, bool loop)
	{
		var source = Source(ref _musicSource);
		source.clip = Resources.Load<AudioClip>("Music/" + name);
		source.loop = loop;
		source.volume = musicVolumePersistent;
		source.Play();
	}

	public void StopMusic()
	{
		if (_musicSource)
			_musicSource.Stop();
	}

	void LoadQueued()
	{
		for (int i = 0; i < _queue.Count; i++)
			Load(_queue[i]);
		_queue.Clear();
	}

	void Load(PPSound sound)
	{
		sound.clip = Resources.Load<AudioClip>("Sounds/" + sound.alias);
		_queue.Remove(sound);
	}

	static AudioSource Source(ref AudioSource source)
	{
		// A destroyed source is made anew on the next call.
		if (!source)
		{
			var go = new GameObject("PPSoundManager");
			Object.DontDestroyOnLoad(go);
			source = go.AddComponent<AudioSource>();
		}
		return source;
	}
}
