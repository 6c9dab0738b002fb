// Engine stand-in (Unity is a host that can't be had here): the frame loop and the host API that the player
// program (stubs/UnityPlayer) and the tests drive the stand-in with. Nothing of it is Unity's own API.
//
//   EngineHost.Reset()                     a restart: destroys every object, clears coroutines, Resources' cache, Input,
//                                          the screen's settings and PlayerPrefs' memory (saved, then read again from
//                                          the data folder); time 0; the scene table stays
//   EngineHost.Frame()                     runs one frame; EngineHost.Frames(int n) runs n frames
//   EngineHost.frameTime                   the fixed step a frame advances time by (seconds, default 1/60)
//   EngineHost.version                     the game's version, Application.version (default "1.0")
//   EngineHost.dataPath                    the player's data folder (Application.persistentDataPath, PlayerPrefs' file)
//   EngineHost.resourcesPath               the folder Resources.Load reads (default: src/Assets/Resources found from
//                                          the working directory upward)
//   EngineHost.RegisterScene(string pattern, Action build)  a scene of the scene table (a name, or a prefix ending
//                                          in '*'; the order of registration gives the build index): build makes it
//   EngineHost.RegisterScene(string pattern, Type root)    the scene is a "Main Camera" GameObject (Camera tagged
//                                          MainCamera) and a GameObject named after the scene carrying the root
//                                          component, laid out by the prefab data file Scenes/<name> under
//                                          resourcesPath if there is one; reference fields left empty are filled
//                                          with blank children before Awake
//   EngineHost.errors                      the errors and exceptions Debug logged since Reset
//   EngineHost.requests                    the WWW requests still waiting for their answer
//   Input, fed between frames (shows in the next frame, see Input.cs):
//   EngineHost.Touch(int fingerId, TouchPhase phase, Vector2 position)   a touch begins, moves, ends or is canceled
//   EngineHost.Mouse(Vector2 position)     the mouse pointer's position
//   EngineHost.MouseButton(int button, bool down)   a mouse button pressed or released
//   EngineHost.Key(KeyCode key, bool down) a key pressed or released
//   EngineHost.ClearInput()                no touch, no button, no key
//
// A frame: time advances; FixedUpdate steps and the coroutines waiting for them; Start for behaviours that
// haven't started; Update; coroutines (yield null, WaitForSeconds, finished operations); LateUpdate; pending
// Destroy calls; WaitForEndOfFrame coroutines; a pending scene load.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal const int PhaseFixed = 0, PhaseUpdate = 1, PhaseEndOfFrame = 2;

		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();

		public static float frameTime = 1f / 60f;
		public static string version = "1.0";
		public static readonly List<string> errors = new List<string>();

		public static string dataPath
		{
			get { return Application.s_DataPath; }
			set { PlayerPrefs.Forget(); Application.s_DataPath = value; }
		}

		public static string resourcesPath
		{
			get { return Resources.s_Root ?? (Resources.s_Root = Resources.FindRoot()); }
			set { Resources.s_Root = value; Resources.s_Cache.Clear(); }
		}

		public static int requests { get { return WWW.s_Running; } }

		public static void RegisterScene(string pattern, Action build) { SceneManager.Register(pattern, build); }

		public static void RegisterScene(string pattern, Type root)
		{
			SceneManager.Register(pattern, () => Blank.SceneRoot(SceneManager.s_Loading, root));
		}

		public static void Touch(int fingerId, TouchPhase phase, Vector2 position) { Input.FeedTouch(fingerId, phase, position); }
		public static void Mouse(Vector2 position) { Input.FeedMouse(position); }
		public static void MouseButton(int button, bool down) { Input.FeedKey(KeyCode.Mouse0 + button, down); }
		public static void Key(KeyCode key, bool down) { Input.FeedKey(key, down); }
		public static void ClearInput() { Input.Clear(); }

		public static void Reset()
		{
			// Objects made while others are destroyed (a singleton's helper made again) are destroyed too.
			GameObject[] roots;
			while ((roots = s_GameObjects.Where(go => go.alive && go.transform.parent == null).ToArray()).Length > 0)
				foreach (var go in roots)
					if (go.alive) DestroyNow(go);
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_PendingDestroys.Clear();
			Resources.s_Cache.Clear();
			SceneManager.Reset();
			PlayerPrefs.Forget();
			Input.Clear();
			Time.Reset();
			Screen.Reset();
			errors.Clear();
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void Frame()
		{
			// Time advances by the fixed frameTime each frame, unlike Unity, where a frame's
			// deltaTime is the real time the frame took.
			Time.Advance(frameTime);
			while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixed = true;
				Dispatch("FixedUpdate");
				Time.s_InFixed = false;
				RunCoroutines(PhaseFixed);
			}
			// Start runs after this frame's FixedUpdate steps, and Dispatch skips behaviours that
			// haven't started. A new behaviour's first FixedUpdate therefore comes a frame later
			// than in Unity, which calls Start before FixedUpdate.
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.alive && !mb.m_Started && mb.m_Notified)
				{
					mb.m_Started = true;
					Call(mb, Messages.Find(mb.GetType(), "Start"), null);
				}
			Dispatch("Update");
			Animation.FireEvents();
			RunCoroutines(PhaseUpdate);
			Dispatch("LateUpdate");
			foreach (var d in s_PendingDestroys.ToArray())
				if (d.Value <= Time.time)
				{
					s_PendingDestroys.Remove(d);
					DestroyNow(d.Key);
				}
			RunCoroutines(PhaseEndOfFrame);
			s_Coroutines.RemoveAll(c => c.done);
			s_Behaviours.RemoveAll(b => !b.alive);
			Input.EndFrame();
			SceneManager.LoadPending();
		}

		static void Dispatch(string message)
		{
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.alive && mb.m_Started && mb.m_Notified)
					Call(mb, Messages.Find(mb.GetType(), message), null);
		}

		static void RunCoroutines(int phase)
		{
			foreach (var co in s_Coroutines.ToArray())
				if (co.Ready(phase)) co.Step();
		}

		internal static void Call(object target, MethodInfo m, object[] args)
		{
			if (m == null || args == null && m.GetParameters().Length > 0) return;
			try
			{
				var r = m.Invoke(target, args);
				var routine = r as System.Collections.IEnumerator;
				if (routine != null && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException, target as Object);
			}
		}

		// Brings the messages of every behaviour under go up to date with its active state.
		internal static void Sync(GameObject go)
		{
			if (!go.alive || !go.m_InScene) return;
			foreach (var c in go.m_Components.ToArray()) SyncComponent(c);
			foreach (var child in go.transform.m_Children.ToArray()) Sync(child.gameObject);
		}

		internal static void SyncComponent(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null)
			{
				if (c.alive && !c.m_Awoken && c.gameObject.activeInHierarchy)
				{
					c.m_Awoken = true;
					c.EngineAwake();
				}
				return;
			}
			if (!mb.alive) return;
			var go = mb.gameObject;
			bool active = go.activeInHierarchy;
			if (active && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, Messages.Find(mb.GetType(), "Awake"), null);
			}
			bool on = mb.alive && mb.enabled && go.activeInHierarchy;
			if (on != mb.m_Notified)
			{
				mb.m_Notified = on;
				Call(mb, Messages.Find(mb.GetType(), on ? "OnEnable" : "OnDisable"), null);
			}
			if (!go.activeInHierarchy) mb.StopAllCoroutines();
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (var child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
				go.m_Destroyed = true;
				s_GameObjects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp == null) { obj.m_Destroyed = true; return; }
			if (comp is Transform && comp.gameObject.alive)
			{
				Debug.LogError("Can't destroy Transform component of '" + comp.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			DestroyComponent(comp);
			comp.gameObject.m_Components.Remove(comp);
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.StopAllCoroutines();
				if (mb.m_Notified)
				{
					mb.m_Notified = false;
					Call(mb, Messages.Find(mb.GetType(), "OnDisable"), null);
				}
				if (mb.m_Awoken) Call(mb, Messages.Find(mb.GetType(), "OnDestroy"), null);
			}
			c.m_Destroyed = true;
		}
	}
}
