using UnityEngine;

// Puts an opaque thing that isn't controllable by itself under a controller: the controller's
// effective opacity becomes the thing's opacity.
public class OpaqueControllable : MonoBehaviour, IPPOpacityControllable
{
	public IPPOpaque opaque;
	public PPOpacityController opacityController;

	void Start()
	{
		if (opacityController)
			opacityController.Register(this);
	}

	void OnDestroy()
	{
		if (opacityController)
			opacityController.Unregister(this);
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		if (opaque != null)
			opaque.opacity = value;
	}
}
