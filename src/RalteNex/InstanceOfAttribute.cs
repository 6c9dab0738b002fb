using System;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Lets the inspector take for an object field only objects that are instances of the type.
	/// </summary>
	public class InstanceOfAttribute : PropertyAttribute
	{
		public readonly Type type;

		public InstanceOfAttribute(Type type)
		{
			this.type = type;
		}
	}
}
