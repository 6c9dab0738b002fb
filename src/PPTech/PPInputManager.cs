using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalteNex;
using UnityEngine;

// Reads the engine's touches once a frame (at the first RefreshTouches of the frame: each frame
// from PPTech's frame hook, and before a layer's Touches or a button's fireAction answer), puts each new touch on the front
// layer under it, and hands it to the button under it in that layer: a touch that comes down and
// is lifted on an enabled button fires the button.
public class PPInputManager : GlobalSingleton<PPInputManager>
{
	readonly List<PPInputLayer> _layers = new List<PPInputLayer>();
	readonly List<PPTouchInfo> _touches = new List<PPTouchInfo>();
	readonly List<PPButtonBase> _buttons = new List<PPButtonBase>();
	ReadOnlyCollection<PPInputLayer> _readOnlyLayers;
	int _frame = -1;

	public PPInputLayer groundLayer { get; private set; }

	// The layers, front (lowest z) first; the ground layer is the last.
	public ReadOnlyCollection<PPInputLayer> layers { get { return _readOnlyLayers; } }

	protected override void DoAwake()
	{
		groundLayer = new PPInputLayer(null, float.MaxValue);
		_layers.Add(groundLayer);
		_readOnlyLayers = _layers.AsReadOnly();
	}

	// The front active layer whose area holds the screen point.
	public PPInputLayer GetLayer(Vector2 screenPosition)
	{
		for (int i = 0; i < _layers.Count; i++)
		{
			var layer = _layers[i];
			if (layer.isActive && layer.Contains(layer.ToWorld(screenPosition)))
				return layer;
		}
		return groundLayer;
	}

	public void UpdateLayer(PPInputLayer layer, float z)
	{
		layer.z = z;
		Sort();
	}

	internal void AddLayer(PPInputLayer layer)
	{
		PPFrameHook.Add(RefreshTouches);
		_layers.Add(layer);
		Sort();
	}

	internal void RemoveLayer(PPInputLayer layer)
	{
		_layers.Remove(layer);
	}

	internal void AddButton(PPButtonBase button)
	{
		PPFrameHook.Add(RefreshTouches);
		if (!_buttons.Contains(button))
			_buttons.Add(button);
	}

	internal void RemoveButton(PPButtonBase button)
	{
		_buttons.Remove(button);
	}

	void Sort()
	{
		_layers.RemoveAll(l => l != groundLayer && !l.area);
		_layers.Sort((a, b) => a.z.CompareTo(b.z));
	}

	public void RefreshTouches()
	{
		PPFrameHook.Add(RefreshTouches);
		if (_frame == PPFrameHook.frame)
			return;
		_frame = PPFrameHook.frame;
		var input = Input.touches;
		for (int i = _touches.Count - 1; i >= 0; i--)
		{
			var info = _touches[i];
			if (info.State == PPTouchState.End || info.State == PPTouchState.Cancel && !IsHeld(input, info.fingerId))
				Remove(i);
		}
		for (int i = 0; i < input.Length; i++)
			Read(input[i]);
		for (int i = _touches.Count - 1; i >= 0; i--)
		{
			if (!IsHeld(input, _touches[i].fingerId))
				_touches[i].Cancel();
		}
		for (int i = 0; i < _touches.Count; i++)
			Deliver(_touches[i]);
	}

	static bool IsHeld(Touch[] input, int fingerId)
	{
		for (int i = 0; i < input.Length; i++)
		{
			if (input[i].fingerId == fingerId)
				return true;
		}
		return false;
	}

	void Read(Touch touch)
	{
		var info = _touches.Find(t => t.fingerId == touch.fingerId);
		if (info == null)
		{
			if (touch.phase != TouchPhase.Began)
				return;
			var layer = GetLayer(touch.position);
			info = PPTouchInfo.Acquire(touch.fingerId, layer, touch.position);
			_touches.Add(info);
			layer.touches.Add(info);
			if (layer.CancelCheckDelegate != null && layer.CancelCheckDelegate(info.Position))
				info.Cancel();
			return;
		}
		info.MoveTo(touch.position);
		if (touch.phase == TouchPhase.Canceled)
			info.Cancel();
		else if (info.State != PPTouchState.Cancel)
			info.State = touch.phase == TouchPhase.Ended ? PPTouchState.End : PPTouchState.Move;
	}

	void Remove(int index)
	{
		var info = _touches[index];
		_touches.RemoveAt(index);
		info.layer.touches.Remove(info);
		info.Release();
	}

	void Deliver(PPTouchInfo info)
	{
		if (info.State == PPTouchState.Begin)
		{
			info.button = FindButton(info.layer, info.Position);
			if (info.button)
				info.button.Press(true);
			return;
		}
		var button = info.button;
		if (!button)
			return;
		bool keep = button.isActiveAndEnabled && button.takesInput && !info.IsExclusive && info.State != PPTouchState.Cancel;
		bool inside = keep && button.CheckPosition(info.Position);
		if (!keep || info.State == PPTouchState.End)
			info.button = null;
		button.Press(keep && inside && info.State == PPTouchState.Move);
		if (keep && inside && info.State == PPTouchState.End)
			button.Fire();
	}

	// The button in the layer under the point that takes input; of several, the front one (lowest z),
	// and of those at one depth the latest made.
	PPButtonBase FindButton(PPInputLayer layer, Vector2 position)
	{
		PPButtonBase found = null;
		for (int i = _buttons.Count - 1; i >= 0; i--)
		{
			var button = _buttons[i];
			if (!button)
			{
				_buttons.RemoveAt(i);
				continue;
			}
			if (!button.isActiveAndEnabled || !button.takesInput || button.layer != layer || !button.CheckPosition(position))
				continue;
			if (!found || button.transform.position.z < found.transform.position.z)
				found = button;
		}
		return found;
	}
}
