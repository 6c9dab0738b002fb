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
			var obj = new GameObject(typeof(TSelf).Name);
			Object.DontDestroyOnLoad(obj);
			_helper = AddHelper(obj);
			base.Setup();
		}

		protected abstract THelper AddHelper(GameObject obj);
	}
}
