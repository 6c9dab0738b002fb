using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// A SingletonBehaviour that is made on a new GameObject when the scene has none.
	/// </summary>
	public abstract class AutoSingletonBehaviour<T> : SingletonBehaviour<T> where T : MonoBehaviour
	{
	}
}
