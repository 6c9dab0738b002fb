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

	// Takes away the particles shown: the instance of the reference goes (a new one comes with the
	// next Play); a system of this object's own stops.
	public void Clear()
	{
		if (_instance)
		{
			Destroy(_instance);
			_instance = null;
			_system = null;
		}
		else
			Stop();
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
