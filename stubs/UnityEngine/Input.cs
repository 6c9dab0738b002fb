// Engine stand-in (Unity is a host that can't be had here): Input reads the touches, mouse and keys that the
// host feeds between frames (EngineHost.Touch, Mouse, MouseButton, Key, ClearInput). What is fed shows in the
// next frame; "Down"/"Up" and a touch's Began/Moved/Ended hold for that one frame, then a held touch is Stationary.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Touches and the mouse are fed separately, so a touch never moves mousePosition or presses
	/// Mouse0 as Unity's simulateMouseWithTouches does on touch devices.
	/// </summary>
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		static Vector3 s_Mouse;

		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static Vector3 mousePosition { get { return s_Mouse; } }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		internal static void FeedTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			int i = s_Touches.FindIndex(t => t.fingerId == fingerId);
			// tapCount starts at 1 for every new touch and never rises, where Unity counts quick
			// repeated taps.
			var old = i < 0 ? new Touch { fingerId = fingerId, position = position, tapCount = 1 } : s_Touches[i];
			var touch = new Touch
			{
				fingerId = fingerId,
				position = position,
				deltaPosition = phase == TouchPhase.Began ? Vector2.zero : position - old.position,
				deltaTime = Time.unscaledDeltaTime,
				tapCount = old.tapCount,
				phase = phase,
			};
			if (i < 0) s_Touches.Add(touch);
			else s_Touches[i] = touch;
		}

		internal static void FeedKey(KeyCode key, bool down)
		{
			if (down ? s_Held.Add(key) : s_Held.Remove(key)) (down ? s_Down : s_Up).Add(key);
		}

		internal static void FeedMouse(Vector2 position) { s_Mouse = position; }

		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < s_Touches.Count; i++)
			{
				var t = s_Touches[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				s_Touches[i] = t;
			}
		}

		internal static void Clear()
		{
			s_Touches.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Mouse = Vector3.zero;
		}
	}
}
