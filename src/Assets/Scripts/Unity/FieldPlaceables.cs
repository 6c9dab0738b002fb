using UnityEngine;

public class FieldPlaceables : SingletonBehaviour<FieldPlaceables>
{
}
