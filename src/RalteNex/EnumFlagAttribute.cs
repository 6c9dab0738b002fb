using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Shows an enum field in the inspector as a set of flags.
	/// </summary>
	public class EnumFlagAttribute : PropertyAttribute
	{
	}
}
