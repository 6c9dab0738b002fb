/*
 * Each curve turns value from 0 to 1 into a progress t and returns start + (end - start) * t. The
 * easings table picks one of them by EasingType.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Easing curves: each goes from start (value 0) to end (value 1).
/// </summary>
public static class Easings
{
	public static readonly Dictionary<EasingType, EasingFunc> easings = new Dictionary<EasingType, EasingFunc>
	{
		{ EasingType.Linear, linear },
		{ EasingType.EaseInOutQuad, easeInOutQuad },
		{ EasingType.EaseInOutCubic, easeInOutCubic },
		{ EasingType.EaseOutCirc, easeOutCirc },
		{ EasingType.EaseInOutBack, easeInOutBack },
	};

	public static float linear(float start, float end, float value)
	{
		return start + (end - start) * value;
	}

	public static float easeInOutQuad(float start, float end, float value)
	{
		// Example: value 0.25 gives t = 2 * 0.0625 = 0.125, and value 0.5 gives exactly 0.5 on
		// both branches.
		float t = value < 0.5f ? 2f * value * value : 1f - 2f * (1f - value) * (1f - value);
		return start + (end - start) * t;
	}

	public static float easeInOutCubic(float start, float end, float value)
	{
		float u = 1f - value;
		float t = value < 0.5f ? 4f * value * value * value : 1f - 4f * u * u * u;
		return start + (end - start) * t;
	}

	public static float easeOutCirc(float start, float end, float value)
	{
		float u = value - 1f;
		// Max keeps the root from going negative, which gives NaN, when value is outside 0 to 1.
		return start + (end - start) * (float)Math.Sqrt(Math.Max(0f, 1f - u * u));
	}

	/// <summary>Overshoots a little before start and past end.</summary>
	public static float easeInOutBack(float start, float end, float value)
	{
		const float s = 1.70158f * 1.525f;
		float t = value * 2f;
		if (t < 1f)
		{
			// Example: value 0.25 gives t = 0.5 and 0.125 * (3.595 * 0.5 - 2.595), about -0.1, a
			// dip below start.
			t = 0.5f * t * t * ((s + 1f) * t - s);
		}
		else
		{
			t -= 2f;
			t = 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
		}
		return start + (end - start) * t;
	}
}
