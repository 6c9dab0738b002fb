using UnityEngine;

// A quad: the rect `area` scaled and shifted, textured with the part `uv` of a texture, with a
// colour per corner (Colors, handed to Mesh.colors32 by the user).
public class PPQuadMesh
{
	public readonly Mesh Mesh = new Mesh();
	public readonly Color32[] Colors = { Color.white, Color.white, Color.white, Color.white };

	public PPQuadMesh()
	{
		Mesh.vertices = new Vector3[4];
		Mesh.uv = new Vector2[4];
		Mesh.triangles = new[] { 0, 1, 2, 2, 1, 3 };
		Mesh.colors32 = Colors;
	}

	public void Adjust(Rect area, Vector2 scale, Vector2 offset, Rect uv)
	{
		Mesh.vertices = new[]
		{
			new Vector3(area.xMin * scale.x + offset.x, area.yMin * scale.y + offset.y),
			new Vector3(area.xMin * scale.x + offset.x, area.yMax * scale.y + offset.y),
			new Vector3(area.xMax * scale.x + offset.x, area.yMin * scale.y + offset.y),
			new Vector3(area.xMax * scale.x + offset.x, area.yMax * scale.y + offset.y),
		};
		Mesh.uv = new[] { new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax), new Vector2(uv.xMax, uv.yMin), new Vector2(uv.xMax, uv.yMax) };
	}
}
