using System;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Extension methods of the framework: colors, rotations, reference counting.
	/// </summary>
	public static partial class Extensions
	{
		/// <summary>"RRGGBB", as rich text's &lt;color=#...&gt; takes it.</summary>
		public static string ToHex(this Color color)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(color.r), ToByte(color.g), ToByte(color.b));
		}

		static int ToByte(float channel)
		{
			return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
		}

		/// <summary>The rotation about the view axis that turns the right axis along the vector's x and y.</summary>
		public static Quaternion RotationRightV2(this Vector3 direction)
		{
			return Quaternion.AngleAxis((float)(Math.Atan2(direction.y, direction.x) * 180.0 / Math.PI), Vector3.forward);
		}

		/// <summary>The length of the vector's x and y.</summary>
		public static float LengthV2(this Vector3 vector)
		{
			return (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y);
		}

		/// <summary>The length of the vector's x and y; direction gets them scaled to length 1 (zero for a zero vector).</summary>
		public static float NormalizeV2(this Vector3 vector, out Vector3 direction)
		{
			float length = vector.LengthV2();
			direction = length > 0f ? new Vector3(vector.x / length, vector.y / length, 0f) : Vector3.zero;
			return length;
		}

		/// <summary>The vector's length; direction gets the vector scaled to length 1 (zero for a zero vector).</summary>
		public static float Normalize(this Vector2 vector, out Vector2 direction)
		{
			float length = (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y);
			direction = length > 0f ? new Vector2(vector.x / length, vector.y / length) : Vector2.zero;
			return length;
		}

		/// <summary>The rotation about the view axis that turns the right axis along the vector.</summary>
		public static Quaternion RotationRight(this Vector2 direction)
		{
			return new Vector3(direction.x, direction.y).RotationRightV2();
		}

		/// <summary>negative, zero or positive after the value's sign.</summary>
		public static T Sign<T>(this int value, T negative, T zero, T positive)
		{
			return value < 0 ? negative : value > 0 ? positive : zero;
		}

		/// <summary>Releases the object if it is reference counted.</summary>
		public static void Release(this object obj)
		{
			var counted = obj as IRefCountObject;
			if (counted != null)
			{
				counted.Release();
			}
		}

		/// <summary>Releases the object at the end of the frame: whoever wants to keep it retains it meanwhile.</summary>
		public static T AutoRelease<T>(this T obj) where T : class, IRefCountObject
		{
			if (obj != null)
			{
				AutoReleasePool.current.Add(obj);
			}
			return obj;
		}
	}
}
