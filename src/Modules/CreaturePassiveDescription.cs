/*
 * Base class for components that rewrite a passive's localized description text.
 */
using UnityEngine;

public abstract class CreaturePassiveDescription : MonoBehaviour
{
    public abstract string ProcessDescription(string passive, string description);
}
