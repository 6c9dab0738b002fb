/*
 * Holds one shared offset, (0, 0, -5), named the city screen layer.
 */
using UnityEngine;

public static class CityLayers
{
    public static readonly Vector3 ScreenLayer = new Vector3(0, 0, -5f);
}
