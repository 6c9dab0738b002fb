using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// A global singleton with a MonoBehaviour helper (on a GameObject kept across scenes) that runs its coroutines.
	/// </summary>
	public abstract class GlobalSingleton2<TSelf, THelper> : GlobalSingleton<TSelf>
		where TSelf : GlobalSingleton2<TSelf, THelper>
		where THelper : GlobalSingletonHelper2<TSelf, THelper>
	{
		protected THelper _helper;

		internal override void Setup()
		{
			MakeHelper();
			base.Setup();
		}

		// The helper is made again when its object was destroyed, as a restart of the engine destroys every object.
		internal override void Refresh()
		{
			if (!_helper)
			{
				MakeHelper();
			}
		}

		void MakeHelper()
		{
			var obj = new GameObject(typeof(TSelf).Name);
			Object.DontDestroyOnLoad(obj);
			_helper = AddHelper(obj);
		}

		protected abstract THelper AddHelper(GameObject obj);
	}
}
