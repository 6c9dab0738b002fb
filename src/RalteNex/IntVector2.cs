/*
 * Integer pair with componentwise addition, subtraction and scaling, value equality and a matching
 * hash, usable as a dictionary or set key.
 */
using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// Integer pair: a tile index on the battle field (diagonal coordinates) or an offset between two.
	/// </summary>
	public struct IntVector2 : System.IEquatable<IntVector2>
	{
		public static readonly IntVector2 zero = new IntVector2(0, 0);

		/// <summary>
		/// EqualityComparer Default picks the IEquatable Equals for this struct, so lookups through
		/// it compare without boxing.
		/// </summary>
		public static readonly IEqualityComparer<IntVector2> equalityComparer = EqualityComparer<IntVector2>.Default;

		public int x;
		public int y;

		public IntVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static IntVector2 operator +(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x + b.x, a.y + b.y);
		}

		public static IntVector2 operator -(IntVector2 a, IntVector2 b)
		{
			return new IntVector2(a.x - b.x, a.y - b.y);
		}

		/// <summary>
		/// Only int times vector is defined; vector times int has no operator.
		/// </summary>
		public static IntVector2 operator *(int k, IntVector2 a)
		{
			return new IntVector2(k * a.x, k * a.y);
		}

		public static bool operator ==(IntVector2 a, IntVector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(IntVector2 a, IntVector2 b)
		{
			return a.x != b.x || a.y != b.y;
		}

		public bool Equals(IntVector2 other)
		{
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj)
		{
			return obj is IntVector2 && Equals((IntVector2)obj);
		}

		public override int GetHashCode()
		{
			// Multiplying x by 397 before the xor keeps (1, 2) and (2, 1) apart: 397 ^ 2 = 399
			// against 794 ^ 1 = 795.
			return (x * 397) ^ y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
