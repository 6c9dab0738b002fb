// Stand-in for the FixMath.NET library: Fix64, a Q31.32 fixed-point number held in a long.
// Arithmetic, rounding and comparisons use integers only, so battles come out the same on every CPU.
using System;
using System.Globalization;
using LitJson;

namespace FixMath.NET
{
    /// <summary>
    /// Arithmetic runs unchecked on the raw long, so +, - and * wrap around on overflow, whereas
    /// FixMath.NET saturates these three at its MaxValue or MinValue.
    /// </summary>
    public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>
    {
        const int FractionalBits = 32;
        const long OneRaw = 1L << FractionalBits;
        const long FractionMask = OneRaw - 1;

        readonly long _raw;

        public static readonly Fix64 One = new Fix64(OneRaw);
        public static readonly Fix64 Zero = new Fix64(0L);

        Fix64(long raw)
        {
            _raw = raw;
        }

        public static Fix64 Floor(Fix64 value)
        {
            return new Fix64(value._raw & ~FractionMask);
        }

        public static Fix64 Ceiling(Fix64 value)
        {
            return (value._raw & FractionMask) != 0 ? new Fix64((value._raw & ~FractionMask) + OneRaw) : value;
        }

        // To the nearest whole number, halves to the even one.
        public static Fix64 Round(Fix64 value)
        {
            long fraction = value._raw & FractionMask;
            var floor = Floor(value);
            if (fraction < OneRaw / 2)
                return floor;
            if (fraction > OneRaw / 2)
                return new Fix64(floor._raw + OneRaw);
            return (floor._raw & OneRaw) == 0 ? floor : new Fix64(floor._raw + OneRaw);
        }

        public static Fix64 Min(Fix64 a, Fix64 b)
        {
            return a._raw <= b._raw ? a : b;
        }

        public static Fix64 Max(Fix64 a, Fix64 b)
        {
            return a._raw >= b._raw ? a : b;
        }

        public static Fix64 operator +(Fix64 a, Fix64 b) { return new Fix64(a._raw + b._raw); }
        public static Fix64 operator -(Fix64 a, Fix64 b) { return new Fix64(a._raw - b._raw); }
        public static Fix64 operator -(Fix64 a) { return new Fix64(-a._raw); }

        /// <summary>
        /// The 128-bit product is shifted right by 32 and cast to long with no range check, so 2^20
        /// times 2^20 (raw 2^52 each, product 2^72 after the shift) comes out as 0, where
        /// FixMath.NET would give MaxValue.
        /// </summary>
        public static Fix64 operator *(Fix64 a, Fix64 b)
        {
            return new Fix64((long)(((Int128)a._raw * b._raw) >> FractionalBits));
        }

        public static Fix64 operator /(Fix64 a, Fix64 b)
        {
            if (b._raw == 0)
                throw new DivideByZeroException();
            return new Fix64((long)(((Int128)a._raw << FractionalBits) / b._raw));
        }

        public static Fix64 operator /(Fix64 a, int b)
        {
            return new Fix64(a._raw / b);
        }

        public static bool operator ==(Fix64 a, Fix64 b) { return a._raw == b._raw; }
        public static bool operator !=(Fix64 a, Fix64 b) { return a._raw != b._raw; }
        public static bool operator <(Fix64 a, Fix64 b) { return a._raw < b._raw; }
        public static bool operator >(Fix64 a, Fix64 b) { return a._raw > b._raw; }
        public static bool operator <=(Fix64 a, Fix64 b) { return a._raw <= b._raw; }
        public static bool operator >=(Fix64 a, Fix64 b) { return a._raw >= b._raw; }

        public static explicit operator Fix64(long value) { return new Fix64(value << FractionalBits); }
        public static explicit operator Fix64(float value) { return new Fix64((long)((double)value * OneRaw)); }
        public static explicit operator Fix64(double value) { return new Fix64((long)(value * OneRaw)); }

        // Whole part, rounded down.
        public static explicit operator long(Fix64 value) { return value._raw >> FractionalBits; }
        public static explicit operator int(Fix64 value) { return (int)(value._raw >> FractionalBits); }
        public static explicit operator float(Fix64 value) { return (float)((double)value._raw / OneRaw); }
        public static explicit operator double(Fix64 value) { return (double)value._raw / OneRaw; }

        public JValue ToJson()
        {
            return (double)this;
        }

        public bool Equals(Fix64 other)
        {
            return _raw == other._raw;
        }

        public override bool Equals(object obj)
        {
            return obj is Fix64 && ((Fix64)obj)._raw == _raw;
        }

        public override int GetHashCode()
        {
            return _raw.GetHashCode();
        }

        public int CompareTo(Fix64 other)
        {
            return _raw.CompareTo(other._raw);
        }

        public override string ToString()
        {
            return ((double)this).ToString(CultureInfo.InvariantCulture);
        }
    }
}
