/*
 * A singleton component with no members beyond what SingletonBehaviour gives it.
 */
using UnityEngine;
using RalteNex;

public class FieldPlaceables : SingletonBehaviour<FieldPlaceables>
{
}
