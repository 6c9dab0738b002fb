using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// The asset naming the languages the game has strings for.
	/// </summary>
	public class LocalizationConfiguration : ScriptableObject
	{
		public LocalizationInfo[] locales;
	}
}
