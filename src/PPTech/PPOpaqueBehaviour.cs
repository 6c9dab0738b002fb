using UnityEngine;

// Common part of what has its own opacity and sits under a controller (sprites, labels,
// backgrounds, controllers): shown opacity = own opacity times the controller's effective opacity.
public abstract class PPOpaqueBehaviour : MonoBehaviour, IPPOpaque, IPPOpacityControllable
{
	public float startOpacity = 1f;

	float? _opacity;
	float _parentOpacity = 1f;
	[SerializeField]
	PPOpacityController _opacityController;

	public float opacity
	{
		get { return _opacity ?? startOpacity; }
		set
		{
			value = Mathf.Clamp01(value);
			if (_opacity == value)
				return;
			_opacity = value;
			OnOpacityChanged();
		}
	}

	public float effectiveOpacity { get { return PPUtilities.Mul01(_parentOpacity, opacity); } }

	public PPOpacityController opacityController
	{
		get { return _opacityController; }
		set
		{
			if (_opacityController == value)
				return;
			if (_opacityController)
				_opacityController.Unregister(this);
			_opacityController = value;
			if (value)
				value.Register(this);
			else
				((IPPOpacityControllable)this).ControllerOpacityChanged(1f);
		}
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		_parentOpacity = value;
		OnOpacityChanged();
	}

	protected virtual void OnOpacityChanged()
	{
	}

	protected virtual void OnDestroy()
	{
		if (_opacityController)
			_opacityController.Unregister(this);
	}
}
