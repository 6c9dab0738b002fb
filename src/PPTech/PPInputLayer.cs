using RalteNex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

// A layer of input: the touches that came down on it. The ground layer takes what no layer in
// front of it (a TouchLayerArea: a popup, a panel) took.
public class PPInputLayer
{
	internal readonly List<PPTouchInfo> touches = new List<PPTouchInfo>();
	readonly ReadOnlyCollection<PPTouchInfo> _touches;
	internal readonly TouchLayerArea area;
	internal float z;

	// Asked with the world position of each touch that comes down on the layer: true cancels it.
	public Func<Vector3, bool> CancelCheckDelegate;

	internal PPInputLayer(TouchLayerArea area, float z)
	{
		this.area = area;
		this.z = z;
		_touches = touches.AsReadOnly();
	}

	public ReadOnlyCollection<PPTouchInfo> Touches
	{
		get
		{
			GlobalSingleton<PPInputManager>.current.RefreshTouches();
			return _touches;
		}
	}

	// The latest touch held on the layer.
	public PPTouchInfo Hover
	{
		get
		{
			var list = Touches;
			return list.Count > 0 ? list[list.Count - 1] : null;
		}
	}

	public Camera camera
	{
		get
		{
			var c = area ? PPGraphicsCore.FindCameraFor(area.gameObject) : Camera.main;
			if (!c && Camera.allCameras.Length > 0)
				c = Camera.allCameras[0];
			return c;
		}
	}

	internal bool isActive { get { return ReferenceEquals(area, null) || area && area.isActive; } }

	internal bool Contains(Vector2 world)
	{
		return ReferenceEquals(area, null) || area.Contains(world);
	}

	// A screen point in the world this layer shows (the screen itself when there is no camera).
	internal Vector2 ToWorld(Vector2 screen)
	{
		var c = camera;
		return c ? (Vector2)c.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f)) : screen;
	}
}
