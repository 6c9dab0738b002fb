using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// An AutoSingletonBehaviour whose GameObject is kept across scenes.
	/// </summary>
	public abstract class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : MonoBehaviour
	{
	}
}
