/*
 * Serializable numerator and denominator pair, kept unreduced.
 */
using System;

namespace BravelandOnline.Core
{
	// A rational number, as items give their level increase per upgrade.
	[Serializable]
	public struct Fraction
	{
		public int numerator;
		public int denominator;

		public Fraction(int numerator, int denominator)
		{
			this.numerator = numerator;
			this.denominator = denominator;
		}

		public bool isValid { get { return denominator != 0 && numerator != 0; } }

		public int Round()
		{
			// Halves round away from zero: 5/2 gives 3 and -5/2 gives -3.
			return (int)Math.Round((double)numerator / denominator, MidpointRounding.AwayFromZero);
		}

		public static Fraction operator *(int a, Fraction b)
		{
			// Only the numerator is scaled, e.g. 3 * 1/2 gives 3/2, which Round turns into 2.
			return new Fraction(a * b.numerator, b.denominator);
		}
	}
}
