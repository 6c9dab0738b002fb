using RalteNex;
using UnityEngine;

// Makes its object (and what is under it in the hierarchy) a layer of input of its own: the
// touches that come down on its area (the whole screen when FullScreen, else the area of its
// button or sprite) go to this layer and not to the layers behind it (higher z). The layer is
// inactive while the object is inactive, or its opacity is zero unless IgnoreOpacityConroller.
public class TouchLayerArea : MonoBehaviour
{
	public bool FullScreen;
	public bool IgnoreOpacityConroller;

	PPInputLayer _layer;

	public PPInputLayer Layer
	{
		get
		{
			if (_layer == null)
			{
				_layer = new PPInputLayer(this, transform.position.z);
				GlobalSingleton<PPInputManager>.current.AddLayer(_layer);
			}
			return _layer;
		}
	}

	public static TouchLayerArea FindLayer(Component component)
	{
		return component.GetComponentInParent<TouchLayerArea>();
	}

	// Takes the object's z again as the layer's depth after it moved.
	public void RefreshLayer()
	{
		GlobalSingleton<PPInputManager>.current.UpdateLayer(Layer, transform.position.z);
	}

	void Awake()
	{
		Layer.z = transform.position.z;
	}

	void OnDestroy()
	{
		if (_layer != null)
			GlobalSingleton<PPInputManager>.current.RemoveLayer(_layer);
	}

	internal bool isActive
	{
		get
		{
			if (!isActiveAndEnabled)
				return false;
			var controller = IgnoreOpacityConroller ? null : GetComponentInParent<PPOpacityController>();
			return !controller || controller.effectiveOpacity > 0f;
		}
	}

	internal bool Contains(Vector2 world)
	{
		if (FullScreen)
			return true;
		var button = GetComponent<PPButtonBase>();
		if (button)
			return button.CheckPosition(world);
		var sprite = GetComponent<PPSprite>();
		return sprite && PPButtonBase.AreaContains(transform, sprite.GetSpriteArea(), world);
	}
}
