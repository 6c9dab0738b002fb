// Stand-in for the LitJson library the game used (JValue DOM): a JSON value of one of the JValueType kinds.
// JSON null is held as a C# null; JObject and JArray derive from JValue.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace LitJson
{
    public enum JValueType
    {
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    public delegate bool Converter<TIn, TOut>(TIn input, out TOut output);

    public class JValue
    {
        readonly object _value;

        public JValueType ValueType { get; private set; }

        protected JValue(JValueType type)
        {
            ValueType = type;
        }

        public JValue(int value) : this(JValueType.Int) { _value = value; }
        public JValue(long value) : this(JValueType.Long) { _value = value; }
        public JValue(double value) : this(JValueType.Double) { _value = value; }
        public JValue(bool value) : this(JValueType.Boolean) { _value = value; }
        public JValue(string value) : this(JValueType.String) { _value = value; }

        public JValue this[string key]
        {
            get { return this.Value(key); }
        }

        public JValue this[int index]
        {
            get { var a = this as JArray; return a != null && index >= 0 && index < a.Count ? a[index] : null; }
        }

        internal bool IsNumber
        {
            get { return ValueType == JValueType.Int || ValueType == JValueType.Long || ValueType == JValueType.Double; }
        }

        internal long AsLong()
        {
            return ValueType == JValueType.Double ? (long)(double)_value : Convert.ToInt64(_value);
        }

        internal double AsDouble()
        {
            return Convert.ToDouble(_value);
        }

        internal object RawValue
        {
            get { return _value; }
        }

        public static implicit operator JValue(int value) { return new JValue(value); }
        public static implicit operator JValue(long value) { return new JValue(value); }
        public static implicit operator JValue(float value) { return new JValue((double)value); }
        public static implicit operator JValue(double value) { return new JValue(value); }
        public static implicit operator JValue(bool value) { return new JValue(value); }
        public static implicit operator JValue(string value) { return value == null ? null : new JValue(value); }

        // Dates are kept as round-trip ISO 8601 strings; DateTime() reads them back as local time, DateTimeUtc() as UTC.
        public static implicit operator JValue(DateTime value)
        {
            return new JValue(value.ToString("o", CultureInfo.InvariantCulture));
        }

        public static explicit operator int(JValue v) { return (int)Number(v).AsLong(); }
        public static explicit operator long(JValue v) { return Number(v).AsLong(); }
        public static explicit operator float(JValue v) { return (float)Number(v).AsDouble(); }
        public static explicit operator double(JValue v) { return Number(v).AsDouble(); }

        public static explicit operator bool(JValue v)
        {
            if (v == null || v.ValueType != JValueType.Boolean)
                throw new InvalidCastException("JSON value is not a boolean");
            return (bool)v._value;
        }

        public static explicit operator string(JValue v)
        {
            if (v == null)
                return null;
            if (v.ValueType != JValueType.String)
                throw new InvalidCastException("JSON value is not a string");
            return (string)v._value;
        }

        static JValue Number(JValue v)
        {
            if (v == null || !v.IsNumber)
                throw new InvalidCastException("JSON value is not a number");
            return v;
        }

        public static JValue FromJson(string json)
        {
            using (var doc = JsonDocument.Parse(json))
                return FromElement(doc.RootElement);
        }

        public static JValue ReadJson(JsonReader reader)
        {
            return FromJson(reader.ReadToEnd());
        }

        static JValue FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JObject();
                    foreach (var p in e.EnumerateObject())
                        obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JArray(e.GetArrayLength());
                    foreach (var item in e.EnumerateArray())
                        arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String:
                    return new JValue(e.GetString());
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (e.TryGetInt32(out i))
                        return new JValue(i);
                    if (e.TryGetInt64(out l))
                        return new JValue(l);
                    return new JValue(e.GetDouble());
                case JsonValueKind.True:
                    return new JValue(true);
                case JsonValueKind.False:
                    return new JValue(false);
                default:
                    return null;
            }
        }

        public static void WriteJson(JValue value, JsonWriter writer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            value.Write(writer);
        }

        protected virtual void Write(JsonWriter writer)
        {
            switch (ValueType)
            {
                case JValueType.String: writer.Write((string)_value); break;
                case JValueType.Boolean: writer.Write((bool)_value); break;
                case JValueType.Double: writer.Write((double)_value); break;
                default: writer.Write(AsLong()); break;
            }
        }

        public string ToJson()
        {
            using (var s = new StringWriter(CultureInfo.InvariantCulture))
            {
                Write(new JsonWriter(s));
                return s.ToString();
            }
        }

        // A string value is its text, as the game reads names out of arrays; any other value its JSON.
        public override string ToString()
        {
            return ValueType == JValueType.String ? (string)_value : ToJson();
        }
    }
}
