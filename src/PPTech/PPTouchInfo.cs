using System.Collections.Generic;
using UnityEngine;

// One touch as PPInputManager tracks it, in the layer it came down on. Reference-counted: the
// layer holds it while the touch lasts; whoever keeps it longer Retains it.
public class PPTouchInfo
{
	static readonly Stack<PPTouchInfo> _pool = new Stack<PPTouchInfo>();

	int _references;
	internal int fingerId;
	internal PPInputLayer layer;
	internal PPButtonBase button;

	public PPTouchState State { get; internal set; }
	public Vector2 ScreenOrigin { get; private set; }
	public Vector2 ScreenPosition { get; private set; }
	// The position in the world, through the camera of the touch's layer.
	public Vector2 Position { get; private set; }
	public bool IsExclusive { get; private set; }

	internal static PPTouchInfo Acquire(int fingerId, PPInputLayer layer, Vector2 screenPosition)
	{
		var info = _pool.Count > 0 ? _pool.Pop() : new PPTouchInfo();
		info._references = 1;
		info.fingerId = fingerId;
		info.layer = layer;
		info.button = null;
		info.IsExclusive = false;
		info.State = PPTouchState.Begin;
		info.ScreenOrigin = screenPosition;
		info.MoveTo(screenPosition);
		return info;
	}

	internal void MoveTo(Vector2 screenPosition)
	{
		ScreenPosition = screenPosition;
		Position = layer.ToWorld(screenPosition);
	}

	// Claims the touch for its caller alone (a drag, a hold): buttons let it go. False when it
	// already was exclusive or is over.
	public bool UpgradeToExclusive()
	{
		if (IsExclusive || State == PPTouchState.End || State == PPTouchState.Cancel)
			return false;
		IsExclusive = true;
		return true;
	}

	public void Cancel()
	{
		if (State != PPTouchState.End)
			State = PPTouchState.Cancel;
	}

	public PPTouchInfo Retain()
	{
		_references++;
		return this;
	}

	public void Release()
	{
		if (--_references == 0)
		{
			layer = null;
			button = null;
			_pool.Push(this);
		}
	}
}
