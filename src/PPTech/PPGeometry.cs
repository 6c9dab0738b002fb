using UnityEngine;

public static class PPGeometry
{
	// Distance along the ray (direction of unit length) to where it meets the rect's border:
	// the exit point for an origin inside the rect, the entry point for one outside.
	public static bool IntersectRayRect2D(Vector2 origin, Vector2 direction, Rect rect, out float distance)
	{
		float near = float.NegativeInfinity, far = float.PositiveInfinity;
		distance = 0f;
		if (!Slab(origin.x, direction.x, rect.xMin, rect.xMax, ref near, ref far) ||
			!Slab(origin.y, direction.y, rect.yMin, rect.yMax, ref near, ref far) ||
			far < 0f)
			return false;
		distance = near >= 0f ? near : far;
		return true;
	}

	static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
	{
		if (Mathf.Approximately(direction, 0f))
			return origin >= min && origin <= max;
		float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
		near = Mathf.Max(near, Mathf.Min(t1, t2));
		far = Mathf.Min(far, Mathf.Max(t1, t2));
		return near <= far;
	}
}
