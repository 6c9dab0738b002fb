/*
 * Inspector attribute whose FillItems hook adds nothing unless a subclass overrides it.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringSelectAttribute : PropertyAttribute
{
	public virtual void FillItems (List<KeyValuePair<string, string>> items)
	{
	}
}
