using UnityEngine;

// Plays the particle system of `reference` (a prototype, instantiated under this object on first
// use) or, without one, the system on this object; shown only while its opacity is above zero.
public class ParticleReference : PPOpaqueBehaviour
{
	public GameObject reference;

	GameObject _instance;
	ParticleSystem _system;

	ParticleSystem system
	{
		get
		{
			if (_system)
				return _system;
			if (reference && !_instance)
			{
				_instance = Instantiate(reference, transform.position, transform.rotation);
				_instance.transform.SetParent(transform);
				_instance.SetActive(effectiveOpacity > 0f);
			}
			return _system = (_instance ? _instance : gameObject).GetComponentInChildren<ParticleSystem>(true);
		}
	}

	public void Play()
	{
		var s = system;
		if (s)
			s.Play();
	}

	public void Stop()
	{
		var s = system;
		if (s)
			s.Stop();
	}

	public void Clear()
	{
		var s = system;
		if (s)
			s.Clear();
	}

	public bool IsAlive()
	{
		var s = system;
		return s && s.IsAlive();
	}

	protected override void OnOpacityChanged()
	{
		if (_instance)
			_instance.SetActive(effectiveOpacity > 0f);
	}
}
