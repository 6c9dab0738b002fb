/*
 * Property attribute carrying an optional property name; the parameterless constructor leaves it
 * null.
 */
using UnityEngine;

public sealed class CreatureAnimationAttribute : PropertyAttribute
{
	public readonly string property;

	public CreatureAnimationAttribute ()
	{
	}

	public CreatureAnimationAttribute (string property)
	{
		this.property = property;
	}
}
