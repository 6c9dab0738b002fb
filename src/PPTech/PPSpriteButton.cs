using PPTech;
using UnityEngine;

// A button drawn by the sprite on its object (visual), which shows the sprite of its state:
// NormalState (the sprite's start sprite when unset), PressedState, DisabledState, HoverState
// (the normal one when unset).
public class PPSpriteButton : PPButtonBase
{
	[SerializeField]
	string _normalState;
	[SerializeField]
	string _pressedState;
	[SerializeField]
	string _disabledState;
	[SerializeField]
	string _hoverState;
	PPOpacityController _opacityController;
	PPSprite _visual;

	// Found (or added) on first use: a popup may set the button's state before the button's own Awake.
	public PPSprite visual
	{
		get
		{
			if (!_visual)
				_visual = GetComponent<PPSprite>();
			if (!_visual)
				_visual = gameObject.AddComponent<PPSprite>();
			return _visual;
		}
	}

	public string NormalState
	{
		get { return _normalState; }
		set
		{
			_normalState = value;
			if (state == PPButtonState.Normal)
				OnStateChanged();
		}
	}

	public string PressedState { get { return _pressedState; } set { _pressedState = value; } }
	public string DisabledState { get { return _disabledState; } set { _disabledState = value; } }
	public string HoverState { get { return _hoverState; } set { _hoverState = value; } }

	// The controller of the button's opacity (its visual's), made on first use when it has none.
	public PPOpacityController OpacityController
	{
		get
		{
			if (_opacityController)
				return _opacityController;
			_opacityController = GetComponent<PPOpacityController>();
			if (!_opacityController)
				_opacityController = gameObject.AddComponent<PPOpacityController>();
			if (!visual.opacityController)
				visual.opacityController = _opacityController;
			return _opacityController;
		}
	}

	public void ChangeSprite(string normal, string pressed, string hover, string disabled)
	{
		_normalState = normal;
		_pressedState = pressed;
		_hoverState = hover;
		_disabledState = disabled;
		OnStateChanged();
	}

	protected override void OnStateChanged()
	{
		string normal = string.IsNullOrEmpty(_normalState) ? visual.startSprite : _normalState;
		string sprite = state == PPButtonState.Pressed ? _pressedState
			: state == PPButtonState.DownDisabled ? _disabledState
			: state == PPButtonState.Hover ? _hoverState : normal;
		visual.Play(string.IsNullOrEmpty(sprite) ? normal : sprite);
	}
}
