using System;
using PPTech;
using RalteNex;
using UnityEngine;

// A button: a touch that comes down and is lifted on its area fires it (Tap runs, and fireAction
// is true for that frame) while it is enabled, receives input and is shown (opacity above zero).
// Its area is TouchArea (around its position, in its own units) when set, else its sprite's.
public class PPButtonBase : MonoBehaviour
{
	// Half the width of the margin around the area that still counts as on it, in world units.
	const float Tolerance = 0.5f;

	public Action<PPButtonBase> Tap;
	public int Index;
	public string Tag;
	public GameObject ObjectReference;
	public Component ComponentReference;
	public Rect TouchArea;

	[SerializeField]
	bool _isEnabled = true;
	[SerializeField]
	bool _shouldReceiveInput = true;
	bool _keepPressed;
	bool _pressed;
	int _fireFrame = -1;

	protected PPButtonState state { get; private set; }

	public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; Press(_pressed); } }

	public bool ShouldReceiveInput { get { return _shouldReceiveInput; } set { _shouldReceiveInput = value; } }

	// Shows the button pressed whatever the touches do.
	public bool keepPressed { get { return _keepPressed; } set { _keepPressed = value; Press(_pressed); } }

	public bool fireAction
	{
		get
		{
			GlobalSingleton<PPInputManager>.current.RefreshTouches();
			return _fireFrame == PPFrameHook.frame;
		}
	}

	internal PPInputLayer layer
	{
		get
		{
			var area = TouchLayerArea.FindLayer(this);
			return area ? area.Layer : GlobalSingleton<PPInputManager>.current.groundLayer;
		}
	}

	internal bool takesInput
	{
		get
		{
			if (!_isEnabled || !_shouldReceiveInput)
				return false;
			var controller = GetComponentInParent<PPOpacityController>();
			var sprite = GetComponent<PPSprite>();
			return (!controller || controller.effectiveOpacity > 0f) && (!sprite || sprite.effectiveOpacity > 0f);
		}
	}

	protected virtual void Awake()
	{
		GlobalSingleton<PPInputManager>.current.AddButton(this);
		Press(false);
	}

	protected virtual void OnDestroy()
	{
		GlobalSingleton<PPInputManager>.current.RemoveButton(this);
	}

	public bool CheckPosition(Vector2 position)
	{
		var sprite = GetComponent<PPSprite>();
		var area = TouchArea != new Rect() || !sprite ? TouchArea : sprite.GetSpriteArea();
		return AreaContains(transform, area, position);
	}

	// Whether a world point lies on an area given around the transform's position in its own units.
	internal static bool AreaContains(Transform transform, Rect area, Vector2 world)
	{
		var d = Quaternion.Inverse(transform.rotation) * ((Vector3)world - transform.position);
		var s = transform.lossyScale;
		if (s.x == 0f || s.y == 0f)
			return false;
		float x = d.x / s.x, y = d.y / s.y, ex = Tolerance / Mathf.Abs(s.x), ey = Tolerance / Mathf.Abs(s.y);
		return x >= area.xMin - ex && x <= area.xMax + ex && y >= area.yMin - ey && y <= area.yMax + ey;
	}

	internal void Press(bool pressed)
	{
		_pressed = pressed;
		var next = !_isEnabled ? PPButtonState.DownDisabled : pressed || _keepPressed ? PPButtonState.Pressed : PPButtonState.Normal;
		if (next == state)
			return;
		state = next;
		OnStateChanged();
	}

	internal void Fire()
	{
		_fireFrame = PPFrameHook.frame;
		if (Tap != null)
			Tap(this);
	}

	protected virtual void OnStateChanged()
	{
	}
}
