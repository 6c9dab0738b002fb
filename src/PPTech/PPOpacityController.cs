using System.Collections.Generic;
using UnityEngine;

// Nested opacity: what is registered here gets this controller's effective opacity (its own
// opacity times that of its parent controller) whenever either changes.
public class PPOpacityController : PPOpaqueBehaviour
{
	protected bool _started;
	protected List<IPPOpacityControllable> _controllables = new List<IPPOpacityControllable>();

	// What is registered here; setting it replaces all of them.
	public IPPOpacityControllable[] controllables
	{
		get { return _controllables.ToArray(); }
		set
		{
			_controllables.Clear();
			foreach (var controllable in value)
			{
				if (controllable != null)
					Register(controllable);
			}
		}
	}

	public virtual void Start()
	{
		_started = true;
		OnOpacityChanged();
	}

	public void Register(IPPOpacityControllable controllable)
	{
		if (!_controllables.Contains(controllable))
			_controllables.Add(controllable);
		controllable.ControllerOpacityChanged(effectiveOpacity);
	}

	public void Unregister(IPPOpacityControllable controllable)
	{
		_controllables.Remove(controllable);
	}

	protected override void OnOpacityChanged()
	{
		float value = effectiveOpacity;
		for (int i = _controllables.Count - 1; i >= 0; i--)
		{
			if (i >= _controllables.Count)
				continue;
			var obj = _controllables[i] as Object;
			if (!ReferenceEquals(obj, null) && !obj)
				_controllables.RemoveAt(i);
			else
				_controllables[i].ControllerOpacityChanged(value);
		}
	}
}
