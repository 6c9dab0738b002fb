/*
 * Serializable data for a water mesh: the mesh, lines with blend and density values, and UV scale
 * and shift. Each line derives its centre and length from its two end points.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class WaterMesh : MonoBehaviour
{
    public Mesh mesh;
    public WaterMeshLine[] lines;
    public float uvFactor = 1;
    public Vector2 uvShift = Vector2.zero;
}

[System.Serializable]
public struct WaterMeshLine
{
    /// <summary>
    /// For example, a = (0,0) and b = (6,8) give centre (3,4) and length 10.
    /// </summary>
    public Vector2 Center { get { return (a + b) / 2; } }
    public float Length { get { return (b - a).magnitude; } }

    public Vector2 a;
    public Vector2 b;

    public float blendFactor;
    public float density;
}
