/*
 * Scrolls a material by advancing its Shift shader value each frame, and switches itself and its
 * renderer on or off from an opacity controller it joins in Start and leaves in OnDestroy.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour, IPPOpacityControllable {
	public float  Speed  = 0.2f;
	public bool   Invert = false;
	
	private float Shift = 0;
	
	public PPOpacityController OpacityController;
	
	void  Start()
	{
		if (OpacityController)
		{
			OpacityController.Register(this);
		}
	}
	
	void Update()
	{
		// Repeat keeps Shift within 0..1, so 0.95 plus 0.1 wraps to 0.05.
		Shift = Mathf.Repeat(Shift + Speed * Time.deltaTime, 1.0f);
		GetComponent<Renderer>().material.SetFloat("Shift", Shift);
	}
	
	void  OnDestroy()
	{
		if (OpacityController)
		{
			OpacityController.Unregister(this);
		}
	}
	
	void  IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		// Stops callbacks that reach a destroyed component.
		if(!this)
		{
			return;
		}
		// Normally enabled while opacity is above 0; with Invert, enabled while it is below 1.
		var _enabled = !Invert
						? value > 0
						: value < 1.0f;
		
		if(_enabled != enabled)
		{
			enabled = _enabled;
			var _renderer = GetComponent<Renderer>();
			if(_renderer)
			{
				_renderer.enabled = _enabled;
			}
		}
	}
}
