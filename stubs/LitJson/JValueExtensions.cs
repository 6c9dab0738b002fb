// Stand-in for LitJson's typed getters. Each reads the value (or the member `key` of an object) as the asked
// type and answers the default when the receiver is null, the member is missing or null, or of another type.
// Numbers read as any numeric type, and as a bool (true when not zero); a string of an integer reads as an int.
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
    public static class JValueExtensions
    {
        public static JValue Value(this JValue v, string key)
        {
            var obj = v as JObject;
            return obj == null ? null : obj[key];
        }

        public static bool IsNull(this JValue v, string key)
        {
            return v.Value(key) == null;
        }

        public static int Int(this JValue v, int defaultValue = 0)
        {
            int parsed;
            if (v != null && v.ValueType == JValueType.String && int.TryParse((string)v, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                return parsed;
            return v != null && v.IsNumber ? (int)v.AsLong() : defaultValue;
        }

        public static int Int(this JValue v, string key, int defaultValue = 0)
        {
            return v.Value(key).Int(defaultValue);
        }

        public static int? IntOrNull(this JValue v, string key)
        {
            var x = v.Value(key);
            return x != null && x.IsNumber ? (int)x.AsLong() : (int?)null;
        }

        public static long Long(this JValue v, long defaultValue = 0L)
        {
            return v != null && v.IsNumber ? v.AsLong() : defaultValue;
        }

        public static long Long(this JValue v, string key, long defaultValue = 0L)
        {
            return v.Value(key).Long(defaultValue);
        }

        public static double Double(this JValue v, double defaultValue = 0.0)
        {
            return v != null && v.IsNumber ? v.AsDouble() : defaultValue;
        }

        public static double Double(this JValue v, string key, double defaultValue = 0.0)
        {
            return v.Value(key).Double(defaultValue);
        }

        public static float Float(this JValue v, float defaultValue = 0f)
        {
            return (float)v.Double(defaultValue);
        }

        public static float Float(this JValue v, string key, float defaultValue = 0f)
        {
            return v.Value(key).Float(defaultValue);
        }

        public static bool Bool(this JValue v, bool defaultValue = false)
        {
            if (v != null && v.IsNumber)
                return v.AsDouble() != 0;
            return v != null && v.ValueType == JValueType.Boolean ? (bool)v : defaultValue;
        }

        public static bool Bool(this JValue v, string key, bool defaultValue = false)
        {
            return v.Value(key).Bool(defaultValue);
        }

        public static string String(this JValue v)
        {
            return v != null && v.ValueType == JValueType.String ? (string)v : null;
        }

        public static string String(this JValue v, string key)
        {
            return v.Value(key).String();
        }

        public static System.DateTime DateTime(this JValue v, System.DateTime defaultValue = default(System.DateTime))
        {
            return ParseDate(v, DateTimeStyles.None, defaultValue);
        }

        public static System.DateTime DateTime(this JValue v, string key, System.DateTime defaultValue = default(System.DateTime))
        {
            return v.Value(key).DateTime(defaultValue);
        }

        // A date without a zone is taken as UTC.
        public static System.DateTime DateTimeUtc(this JValue v, System.DateTime defaultValue = default(System.DateTime))
        {
            return ParseDate(v, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, defaultValue);
        }

        public static System.DateTime DateTimeUtc(this JValue v, string key, System.DateTime defaultValue = default(System.DateTime))
        {
            return v.Value(key).DateTimeUtc(defaultValue);
        }

        static System.DateTime ParseDate(JValue v, DateTimeStyles styles, System.DateTime defaultValue)
        {
            System.DateTime result;
            var s = v.String();
            return s != null && System.DateTime.TryParse(s, CultureInfo.InvariantCulture, styles, out result) ? result : defaultValue;
        }

        public static JObject Object(this JValue v)
        {
            return v as JObject;
        }

        public static JObject Object(this JValue v, string key)
        {
            return v.Value(key) as JObject;
        }

        public static JArray Array(this JValue v)
        {
            return v as JArray;
        }

        public static JArray Array(this JValue v, string key)
        {
            return v.Value(key) as JArray;
        }

        // The object member `key`, put there new unless it is of the asked kind already. The receiver must be an object.
        public static JObject EnsureObject(this JValue v, string key)
        {
            return Ensure<JObject>(v, key);
        }

        public static JArray EnsureArray(this JValue v, string key)
        {
            return Ensure<JArray>(v, key);
        }

        static T Ensure<T>(JValue v, string key) where T : JValue, new()
        {
            var obj = (JObject)v;
            var member = obj[key] as T;
            if (member == null)
                obj[key] = member = new T();
            return member;
        }

        // Adds to `list` each item the converter accepts; a null array adds nothing.
        public static void Fill<T>(this JArray array, ICollection<T> list, Converter<JValue, T> converter)
        {
            if (array == null)
                return;
            foreach (var v in array)
            {
                T item;
                if (converter(v, out item))
                    list.Add(item);
            }
        }
    }

    public static class JsonExtensions
    {
        // Copies the members of `extra` (if any) into `log`; returns `log`.
        public static JObject AppendExtra(this JObject log, JObject extra)
        {
            if (extra != null)
                foreach (var m in extra)
                    log[m.Key] = m.Value;
            return log;
        }
    }
}
