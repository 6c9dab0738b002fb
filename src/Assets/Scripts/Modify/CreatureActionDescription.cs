/*
 * Base for components that rewrite an action's description text with creature-specific numbers.
 */
using UnityEngine;

public abstract class CreatureActionDescription : MonoBehaviour
{
	public abstract string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack);
}
