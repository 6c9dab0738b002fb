/*
 * Stores an int XORed with a key picked once per run in the static constructor, and converts
 * implicitly to and from int.
 */
using UnityEngine;

namespace BravelandOnline
{
    public struct SecurityInt
    {
        private int? _value;

        public SecurityInt (int value)
        {
            _value = value ^ s_randomValue;
        }

        static SecurityInt ()
        {
            s_randomValue = Random.Range (1, int.MaxValue);
        }

        private static int s_randomValue;

        public static implicit operator int (SecurityInt d)
        {
            // A default struct has no stored value and reads as 0. Example: with key 5, the value
            // 3 is stored as 6, and 6 XOR 5 gives back 3.
            return d._value.HasValue ? d._value.Value ^ s_randomValue : 0;
        }

        public static implicit operator SecurityInt (int d)
        {
            return new SecurityInt (d);
        }

        public override int GetHashCode ()
        {
            return _value.GetValueOrDefault ().GetHashCode ();
        }

        public override string ToString ()
        {
            return ((int)this).ToString ();
        }
    }
}
