using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// The MonoBehaviour that a GlobalSingleton2 adds to its GameObject to run coroutines.
	/// </summary>
	public class GlobalSingletonHelper2<TOwner, TSelf> : MonoBehaviour
		where TOwner : GlobalSingleton2<TOwner, TSelf>
		where TSelf : GlobalSingletonHelper2<TOwner, TSelf>
	{
	}
}
