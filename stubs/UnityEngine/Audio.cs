// Engine stand-in (Unity is a host that can't be had here): audio clips and sources as plain assets and
// components keeping the values set. Nothing is heard; a source reports playing from Play until Stop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = clip != null; }

		public void Stop() { isPlaying = false; }

		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
