/*
 * Integer interpolation, rounded to whole steps, and a product clamped to [0, 1].
 */
using UnityEngine;

public static class PPUtilities
{
	public static int LerpInt(int from, int to, float t)
	{
		// t outside [0, 1] extrapolates; 2 to 7 at t 0.5 gives 2 + RoundToInt(2.5), halves to
		// even, so 4.
		return from + Mathf.RoundToInt((to - from) * t);
	}

	public static int LerpIntStrict(int from, int to, float t)
	{
		return LerpInt(from, to, Mathf.Clamp01(t));
	}

	// Product of two values in [0, 1], kept in [0, 1].
	public static float Mul01(float a, float b)
	{
		return Mathf.Clamp01(a * b);
	}
}
