using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Helpers the game shares: hex directions of the battle field, time and number formatting, search, tweening.
	/// </summary>
	public static partial class Utilities
	{
		const int WaitFpsFrames = 10;
		const float WaitFpsFrameTime = 1f / 20f;

		/// <summary>
		/// The six neighbours of a battle field tile in its diagonal coordinates (tileX, tileY), counter-clockwise
		/// from the right: right, up-right, up-left, left, down-left, down-right. Direction d is the edge that
		/// Field.GetBorderLine(d) draws; d + 3 (mod 6) is the opposite one.
		/// </summary>
		public static readonly IntVector2[] Directions =
		{
			new IntVector2(1, 0),
			new IntVector2(1, 1),
			new IntVector2(0, 1),
			new IntVector2(-1, 0),
			new IntVector2(-1, -1),
			new IntVector2(0, -1),
		};

		/// <summary>
		/// For each direction d, the offsets within two steps that lie that way: the neighbour, the tile beyond it
		/// and the tile between it and the next direction counter-clockwise. Together they cover both rings once.
		/// </summary>
		public static readonly IList<IntVector2[]> DirectionsExtended = MakeDirectionsExtended();

		public static readonly object DummyValue = new object();

		public static readonly UTF8Encoding UTF8Encoding = new UTF8Encoding(false);

		static IList<IntVector2[]> MakeDirectionsExtended()
		{
			var result = new IntVector2[Directions.Length][];
			for (int d = 0; d < Directions.Length; d++)
			{
				var next = Directions[(d + 1) % Directions.Length];
				result[d] = new[] { Directions[d], 2 * Directions[d], Directions[d] + next };
			}
			return Array.AsReadOnly(result);
		}

		public static void AttachTo(this Transform transform, Transform parent)
		{
			AttachTo(transform, parent, Vector3.zero);
		}

		/// <summary>
		/// Makes the transform a child of parent at localPosition, keeping its local rotation and scale.
		/// </summary>
		public static void AttachTo(this Transform transform, Transform parent, Vector3 localPosition)
		{
			transform.SetParent(parent, false);
			transform.localPosition = localPosition;
		}

		/// <summary>"h:mm:ss", or "mm:ss" under an hour.</summary>
		public static string MakeTime(int seconds)
		{
			if (seconds < 0)
			{
				seconds = 0;
			}
			int hours = seconds / 3600;
			int minutes = seconds / 60 % 60;
			return hours > 0
				? string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds % 60)
				: string.Format("{0:00}:{1:00}", minutes, seconds % 60);
		}

		/// <summary>The largest whole unit only: "3 d", "5 h", "12 min", "40 s" (the units are localized).</summary>
		public static string MakeTimeOneComponent(int seconds)
		{
			if (seconds >= 86400)
			{
				return Localization.GetMessageFormat("Utilities.Days", seconds / 86400);
			}
			if (seconds >= 3600)
			{
				return Localization.GetMessageFormat("Utilities.Hours", seconds / 3600);
			}
			if (seconds >= 60)
			{
				return Localization.GetMessageFormat("Utilities.Minutes", seconds / 60);
			}
			return Localization.GetMessageFormat("Utilities.Seconds", Math.Max(seconds, 0));
		}

		/// <summary>A probability from 0 to 1 as a percentage: "12.5%".</summary>
		public static string ChanceToString(float probability)
		{
			return (probability * 100f).ToString("0.#", CultureInfo.InvariantCulture) + "%";
		}

		/// <summary>
		/// Like Array.BinarySearch over a list sorted by compare: the index of the first item comparing equal to
		/// value, else the bitwise complement of the index where value would go.
		/// </summary>
		public static int BinarySearchFirst<T, V>(this IList<T> list, V value, BinarySearchComparer<T, V> compare)
		{
			int low = 0, high = list.Count;
			while (low < high)
			{
				int middle = low + (high - low) / 2;
				if (compare(list[middle], value) < 0)
				{
					low = middle + 1;
				}
				else
				{
					high = middle;
				}
			}
			return low < list.Count && compare(list[low], value) == 0 ? low : ~low;
		}

		/// <summary>BinarySearchFirst over the items' keys.</summary>
		public static int BinarySearchFirst<T, K, V>(this IList<T> list, V value, Func<T, K> key, BinarySearchComparer<K, V> compare)
		{
			return list.BinarySearchFirst(value, (item, v) => compare(key(item), v));
		}

		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}

		/// <summary>The value rounded up to a multiple of step.</summary>
		public static int CeilTo(this int value, int step)
		{
			int rest = value % step;
			return rest == 0 ? value : value + (rest > 0 ? step - rest : -rest);
		}

		/// <summary>The first comparison result unless it is zero (for sorting on several keys).</summary>
		public static int IfZero(int first, int second)
		{
			return first != 0 ? first : second;
		}

		public static void Min(ref float value, float other)
		{
			value = Math.Min(value, other);
		}

		public static void Max(ref float value, float other)
		{
			value = Math.Max(value, other);
		}

		/// <summary>The text cut to maxLength characters, with "..." after the cut.</summary>
		public static string ScaleStringWidth(this string text, int maxLength)
		{
			return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
		}

		/// <summary>A point of the quadratic Bezier curve from start through control to end, t from 0 to 1.</summary>
		public static Vector3 Bezier(float t, Vector3 start, Vector3 control, Vector3 end)
		{
			float u = 1f - t;
			return u * u * start + 2f * u * t * control + t * t * end;
		}

		/// <summary>The direction of the Bezier curve at t.</summary>
		public static Vector3 BezierDerivative(float t, Vector3 start, Vector3 control, Vector3 end)
		{
			return 2f * (1f - t) * (control - start) + 2f * t * (end - control);
		}

		public static Vector2 BezierDerivative(float t, Vector2 start, Vector2 control, Vector2 end)
		{
			return 2f * (1f - t) * (control - start) + 2f * t * (end - control);
		}

		/// <summary>An asset that a build may leave out: null when it isn't there.</summary>
		public static T LoadExcludableObject<T>(string path) where T : UnityEngine.Object
		{
			return Resources.Load<T>(path);
		}

		/// <summary>
		/// For a loop yielding a frame each pass: true while the frames are still slow (after a GC.Collect or a
		/// load), for at most WaitFpsFrames frames.
		/// </summary>
		public static bool WaitFps(ref int counter)
		{
			return ++counter < WaitFpsFrames && Time.unscaledDeltaTime > WaitFpsFrameTime;
		}

		/// <summary>A time the server gave, moved onto this device's clock (compare with DateTime.Now).</summary>
		public static DateTime GetLocalTime(DateTime serverTime, DateTime serverUtcNow, DateTime localUtcNow)
		{
			var offset = localUtcNow.ToUniversalTime() - serverUtcNow.ToUniversalTime();
			return (serverTime.ToUniversalTime() + offset).ToLocalTime();
		}

		public static long ToUnixTime(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}
	}
}
