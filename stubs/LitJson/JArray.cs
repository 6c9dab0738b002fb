// Stand-in for LitJson's JArray: a JSON array.
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    public class JArray : JValue, IEnumerable<JValue>
    {
        readonly List<JValue> _items;

        public JArray() : this(0)
        {
        }

        public JArray(int capacity) : base(JValueType.Array)
        {
            _items = new List<JValue>(capacity);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public new JValue this[int index]
        {
            get { return _items[index]; }
        }

        public void Add(JValue value)
        {
            _items.Add(value);
        }

        // Adds each item that the converter accepts; returns this array.
        public JArray AddRange<T>(IEnumerable<T> items, Converter<T, JValue> converter)
        {
            foreach (var item in items)
            {
                JValue v;
                if (converter(item, out v))
                    _items.Add(v);
            }
            return this;
        }

        // Each item as a string, null where it is none.
        public string[] ToStringArray()
        {
            var result = new string[_items.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = _items[i].String();
            return result;
        }

        public IEnumerator<JValue> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override void Write(JsonWriter writer)
        {
            writer.WriteArrayStart();
            foreach (var v in _items)
                WriteJson(v, writer);
            writer.WriteArrayEnd();
        }
    }
}
