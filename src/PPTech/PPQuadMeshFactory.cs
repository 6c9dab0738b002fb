using System.Collections.Generic;
using UnityEngine;

// Hands out quads from a pool; a released quad is reused by the next Acquire.
public static class PPQuadMeshFactory
{
	static readonly Stack<PPQuadMesh> _pool = new Stack<PPQuadMesh>();

	public static PPQuadMesh Acquire(Rect area, Vector2 scale, Vector2 offset, Rect uv, Object owner)
	{
		var quad = _pool.Count > 0 ? _pool.Pop() : new PPQuadMesh();
		for (int i = 0; i < quad.Colors.Length; i++)
			quad.Colors[i] = Color.white;
		quad.Mesh.colors32 = quad.Colors;
		quad.Mesh.name = owner ? owner.name : string.Empty;
		quad.Adjust(area, scale, offset, uv);
		return quad;
	}

	public static void Release(PPQuadMesh quad)
	{
		if (quad != null && !_pool.Contains(quad))
			_pool.Push(quad);
	}
}
