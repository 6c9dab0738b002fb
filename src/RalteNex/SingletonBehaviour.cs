using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// A MonoBehaviour of which one stands in the scene: T.current is the awake one, or the one found in the scene.
	/// AutoSingletonBehaviour makes one when none is found; GlobalSingletonBehaviour also keeps it across scenes.
	/// </summary>
	public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T s_current;

		bool _awaken;

		public static T current
		{
			get
			{
				if (s_current == null)
				{
					Initialize();
				}
				return s_current;
			}
		}

		public static void Initialize()
		{
			if (s_current != null)
			{
				return;
			}
			var found = (T)FindObjectOfType(typeof(T));
			if (found == null && typeof(AutoSingletonBehaviour<T>).IsAssignableFrom(typeof(T)))
			{
				var obj = new GameObject(typeof(T).Name);
				if (typeof(GlobalSingletonBehaviour<T>).IsAssignableFrom(typeof(T)))
				{
					DontDestroyOnLoad(obj);
				}
				found = obj.AddComponent<T>();
			}
			var singleton = found as SingletonBehaviour<T>;
			if (singleton != null)
			{
				singleton.Awake();
			}
			else
			{
				s_current = found;
			}
		}

		protected void Awake()
		{
			if (_awaken)
			{
				return;
			}
			_awaken = true;
			s_current = this as T;
			DoAwake();
		}

		protected virtual void DoAwake()
		{
		}
	}
}
